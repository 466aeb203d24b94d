/*
 * Describes one tracker as seen over Bluetooth: identity, last signal and battery readings, error
 * and advert flags, connection and authentication state, and raw advertising data. It carries the
 * PropertyChanged event of INotifyPropertyChanged, so observers can follow changes to its settable
 * values.
 */
using System;
using DalroTec.BarrisCentral.BleTypes;
using System.ComponentModel;

namespace DalroTec
{
    public interface ILXTracker : INotifyPropertyChanged
    {
        string TrackerServiceUUID { get; }

        TrackerType TrackerType { get; set; }

        /// <summary>
        /// Nullable, so callers must handle null as well as the two OtaProfile values.
        /// </summary>
        OtaProfile? OtaProfile { get; }
         
        string Mac { get; set; }
        

        string LxUid { get;}

        string Name { get; set; }

        int BatteryLevel { get; set; }

        int Rssi { get; set; }

        TrackerErrorFlags ErrorFlags { get; set; }
        LxBleAdvert.FlagsEnum Flags { get; }

        bool Connected { get; set; }

        bool Authenticated { get; set; }



        int ButtonPresses { get; set; }

        bool InOTAMode { get; set; }

        string OldMacAddress { get; set; }

        byte[] AdvertisingData { get; }

        Int32 ReceivedAdvertismentCount { get;}

        bool IsDisposed { get; }
    }
}
