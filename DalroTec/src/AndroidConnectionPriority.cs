/*
 * Names three connection priority levels as the integers zero, one and two.
 */
namespace DalroTec
{
    public enum AndroidConnectionPriority
    {
        Balanced = 0,
        High = 1,
        LowPower = 2
    }
}
