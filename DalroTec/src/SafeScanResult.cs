/*
 * None is 0, so it is the default value of an unset SafeScanResult.
 */
namespace DalroTec
{
    public enum SafeScanResult
    {
        None,
        Eltera,
        Zone,
        Home
    }
}
