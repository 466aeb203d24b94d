namespace Jallarel
{
    /// <summary>
    /// The first byte written to and read from the status characteristic. Its high nibble is the
    /// StatusCategory.
    /// </summary>
    public enum StatusType : byte
    {
        NotSpecified = 0x00,
        DevicePropPatchVersion = 0x27
    }

    /// <summary>
    /// The high nibble of a StatusType.
    /// </summary>
    public enum StatusCategory : byte
    {
    }

    /// <summary>
    /// The second byte of a status value: how the tracker handled the request.
    /// </summary>
    public enum StatusResult : byte
    {
        Success = 0x00,
        ListElementPending = 0x01,
        NonSpecificFailure = 0xFF
    }
}
