using System;
namespace DalroTec
{
    //Enum used for return the OTA steps Error
    public enum LXTrackerOTASteps
    {
        /// <summary>
        /// The values appear in the same order as the OTA steps run.
        /// </summary>
        LoadFirmwareFile,

        GetImageInfo,

        StartDFU,
        ReceiveFWImage,
        ValidateFW,
        ActiveImageAndReset
    }
}
