/*
 * Bit flags in one byte, so several errors combine: WiFiConnection with OverTemperature gives
 * 0x09, which HasFlag or a mask can test.
 */
using System;

namespace DalroTec
{
    [Flags]
    public enum TrackerErrorFlags : byte
    {
        None              = 0x00,                        
        WiFiConnection    = 0x01,     
        NetworkConnection = 0x02,     
        OverTemperature   = 0x08,
        Token             = 0x10
    }
}
