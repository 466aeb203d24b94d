/*
 * Lists the two OTA profiles that a tracker's nullable OtaProfile property can hold.
 */
namespace DalroTec
{
    public enum OtaProfile
    {
        RealtekDfuProfile,
        ZangorDfuProfile
    }
}
