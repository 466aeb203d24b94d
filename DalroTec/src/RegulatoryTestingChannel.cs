/*
 * Each channel is its own bit (1, 2, 4), so values combine with |: AllChannels is 7, and
 * Channel37|Channel39 is 5.
 */
namespace DalroTec
{
    public enum RegulatoryTestingChannel
    {
        Channel37 = 1 << 0,
        Channel38 = 1 << 1,
        Channel39 = 1 << 2,
        AllChannels = Channel37 | Channel38 | Channel39,
    }
}
