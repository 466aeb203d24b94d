/*
 * Holds the fields shared by adverts and builds the matching advert subclass from a raw payload.
 * TryBuild reads a 16-bit header and a 5-bit revision, then hands the same stream to a subclass
 * constructor that keeps reading where the revision ended. CompareTo ranks discovery adverts above
 * all others and orders them among themselves by user event count.
 */
using System;
using DalroTec.BarrisCentral.Utilities;

namespace DalroTec.BarrisCentral.BleTypes
{
	public class LxBleAdvert : GapType, IComparable<LxBleAdvert>
	{
		public enum RevisionEnum
		{
			LoT_NoData = 1,
			LoT_TemperatureHumidity,
			LX_Discovery,
			LX_GenericData,
			LX_PrivateData,
			LX_Configuration,
		}

		public enum DeviceTypeEnum
		{
			Jallarel = 1,
			Barris = 2,
			Werranabe = 3,
			Proventus = 5,
			Polaris = 6,
			SystemTester = 8,
			NannyNode = 9,
			Lyra = 10,
			Orion = 11,
			Nortenor = 12,
		}

		[Flags]
		public enum FlagsEnum
		{
			RedIssue = 1 << 0,
			YellowIssue = 1 << 1,
			OperatingRangeIssue = 1 << 2,
			RadioConnectivityIssue = 1 << 3,
			CloudIssue = 1 << 4,
			TamperIssue = 1 << 5
		}

		private const int RevisionBitCount = 5;
		protected const int BleAddressBitCount = 48;
		protected const int BatteryLevelBitCount = 4;

		public RevisionEnum Revision;
		public float BatteryLevel;
		public string BleAddress;

		/// <summary>
		/// Returns false for an unrecognised header, an unhandled revision under header 0x0638, or
		/// a payload too short for its advert type.
		/// </summary>
		public static bool TryBuild(byte[] rawPayload, out LxBleAdvert builtAdvert)
		{
			try
			{
				var stream = new BitStream(rawPayload);
				// Bits are read least significant first, so header 0x0638 matches a payload
				// starting with bytes 0x38, 0x06.
				var headerValue = stream.ReadValue(16);
				if (headerValue == (ulong)0x0638 || headerValue == (ulong)0x0145)
				{
					var revision = (RevisionEnum)stream.ReadValue(RevisionBitCount);
					if (revision == RevisionEnum.LoT_NoData || revision == RevisionEnum.LoT_TemperatureHumidity)
					{
						builtAdvert = new LegacyLoTAdvert(revision == RevisionEnum.LoT_NoData, stream);
						// Header 0x0145 overrides the device type read from the stream with Nortenor.
						if (headerValue == (ulong)0x0145)
						{
							((LegacyLoTAdvert)builtAdvert).DeviceType = LxBleAdvert.DeviceTypeEnum.Nortenor;
						}
						return true;
					}
					else if (revision == RevisionEnum.LX_Discovery)
					{
						builtAdvert = new DiscoveryAdvert(stream);
						return true;
					}
					else if (revision == RevisionEnum.LX_GenericData)
					{
						builtAdvert = new GenericDataAdvert(stream);
						return true;
					}
					else if (headerValue == (ulong)0x0145)
					{
						builtAdvert = new LegacyLoTAdvert(revision == RevisionEnum.LoT_NoData, stream);
						((LegacyLoTAdvert)builtAdvert).DeviceType = LxBleAdvert.DeviceTypeEnum.Nortenor;
						return true;
					}
				}
			}
			catch (IndexOutOfRangeException)
			{
				// A payload shorter than the fields its advert type reads is no advert.
			}

			builtAdvert = null;
			return false;
		}

		/// <summary>
		/// Non-discovery adverts all compare equal to one another, and a null argument counts as
		/// non-discovery.
		/// </summary>
		public int CompareTo(LxBleAdvert obj)
		{
			if (this is DiscoveryAdvert)
			{
				if (obj is DiscoveryAdvert)
				{
					return ((DiscoveryAdvert)this).UserEventCount.CompareTo(((DiscoveryAdvert)obj).UserEventCount);
				}
				else
				{
					return 1;
				}
			}
			else
			{
				if (obj is DiscoveryAdvert)
				{
					return -1;
				}
				else
				{
					return 0;
				}
			}
		}
	}
}
