/*
 * Checks the decoders for tracker advertising payloads and records: LxBleAdvert.TryBuild for the
 * legacy, discovery and generic data layouts, plus ManufacturingInfo.Generate and the two
 * WiFiGateway readers. Each advert is built bit by bit with AdvertWriter, starting from Header, so
 * a test lists its fields in the order and widths it writes them. Bits writes a value in a fixed
 * number of bits, and Variable is used where the tests write a field that way. In every failing
 * case shown, the result is false or null rather than an exception.
 */
using DalroTec;
using DalroTec.BarrisCentral.BleTypes;
using DalroTec.DorbeviaCentral.BleTypes;
using Xunit;

namespace TrackAndMonitor.Tests.Sdk
{
    public class AdvertParsingTests
    {
        /// <summary>
        /// These bytes are written in this order and are expected back as 11:22:33:44:55:66, the
        /// reverse order.
        /// </summary>
        private static readonly byte[] Address = { 0x66, 0x55, 0x44, 0x33, 0x22, 0x11 };

        /// <summary>
        /// Every advert starts with a 16-bit header value followed by the revision in 5 bits. The
        /// tests pair each revision with the advert type they expect back.
        /// </summary>
        private static AdvertWriter Header(ulong header, LxBleAdvert.RevisionEnum revision) =>
            new AdvertWriter().Bits(header, 16).Bits((ulong)revision, 5);

        [Fact]
        public void LegacyAdvertReadsItsFieldsAndTheOptionalFlagsAndTemperature()
        {
            // After the header come a 3-bit field, the address, a 1 bit, the press count 5 in 3
            // bits and the battery field 6 in 4 bits, which is expected as 40. The flags 0x21 and
            // the 10-bit temperature 512 follow, and the temperature is expected as 21.2.
            var bytes = Header(0x0638, LxBleAdvert.RevisionEnum.LoT_TemperatureHumidity)
                .Bits(2, 3).Address(Address).Bits(1, 1).Bits(5, 3).Bits(6, 4)
                .Bits(0x21, 8).Bits(512, 10).ToArray();

            Assert.True(LxBleAdvert.TryBuild(bytes, out var advert));
            var lot = Assert.IsType<LegacyLoTAdvert>(advert);
            Assert.Equal("11:22:33:44:55:66", lot.BleAddress);
            Assert.Equal(LxBleAdvert.DeviceTypeEnum.Barris, lot.DeviceType);
            Assert.Equal(5, lot.ButtonPressCount);
            Assert.Equal(40f, lot.BatteryLevel);
            Assert.Equal((byte)0x21, lot.LegacyFlags);
            Assert.Equal(21.2f, lot.LegacyTemperature_C.Value, 3);
        }

        [Fact]
        public void TruncatedLegacyAdvertEndsAfterTheBatteryAndNortenorHeaderSetsTheType()
        {
            // This advert stops right after the battery field, so the flags and temperature read
            // as null. Header 0x0145 gives the Nortenor type, and the battery field 15 reads as
            // 100.
            var bytes = Header(0x0145, LxBleAdvert.RevisionEnum.LoT_NoData)
                .Bits(1, 3).Address(Address).Bits(0, 1).Bits(0, 3).Bits(15, 4).ToArray();

            Assert.True(LxBleAdvert.TryBuild(bytes, out var advert));
            var lot = Assert.IsType<LegacyLoTAdvert>(advert);
            Assert.Equal(LxBleAdvert.DeviceTypeEnum.Nortenor, lot.DeviceType);
            Assert.Equal(100f, lot.BatteryLevel);
            Assert.Null(lot.LegacyFlags);
            Assert.Null(lot.LegacyTemperature_C);
        }

        [Fact]
        public void DiscoveryAdvertReadsTaggedFieldsUntilNone()
        {
            // The 3-bit value 3 is the event count, and the battery field 9 is expected as 60.
            // Tagged fields follow, each a 3-bit Variable tag with its value: flags 0x05, an
            // eight-byte LX_UID, and the version. The version is written as 2, then 3 and 14 each
            // after a 1 bit, then a 0 bit, and reads back as 2.3.14. A final zero tag closes the
            // list.
            var bytes = Header(0x0638, LxBleAdvert.RevisionEnum.LX_Discovery)
                .Bits(3, 3).Address(Address).Bits(9, 4).Variable(12, 6)
                .Variable((ulong)DiscoveryAdvert.DiscoveryType.Flags, 3).Bits(0x05, 8)
                .Variable((ulong)DiscoveryAdvert.DiscoveryType.LX_UID, 3).Address(1, 2, 3, 4, 5, 6, 7, 8)
                .Variable((ulong)DiscoveryAdvert.DiscoveryType.Version, 3).Variable(2, 3)
                .Bits(1, 1).Variable(3, 5).Bits(1, 1).Variable(14, 5).Bits(0, 1)
                .Variable(0, 3).ToArray();

            Assert.True(LxBleAdvert.TryBuild(bytes, out var advert));
            var discovery = Assert.IsType<DiscoveryAdvert>(advert);
            Assert.Equal(3, discovery.UserEventCount);
            Assert.Equal(LxBleAdvert.DeviceTypeEnum.Nortenor, discovery.DeviceType);
            Assert.Equal(LxBleAdvert.FlagsEnum.RedIssue | LxBleAdvert.FlagsEnum.OperatingRangeIssue, discovery.Flags);
            Assert.Equal("0102030405060708", discovery.LX_UID);
            Assert.Equal("2.3.14", discovery.Version);
            Assert.Equal(60f, discovery.BatteryLevel);
        }

        [Fact]
        public void GenericDataAdvertCollectsItsDataElements()
        {
            // The data index 4 follows the header, then elements, each opened by a 5-bit Variable
            // type tag, with a zero tag at the end. The written 550, 45 and 15 are expected as 25
            // °C, 45 % and a 23.5 °C minimum with no maximum. The battery element's 270 is
            // expected as 3.7 V, and its Variable 1 as Charging.
            var bytes = Header(0x0638, LxBleAdvert.RevisionEnum.LX_GenericData)
                .Bits(4, 3).Address(Address).Bits(15, 4)
                .Variable((ulong)GenericDataElement.DataTypeEnum.Flags, 5).Bits(0x20, 8)
                .Variable((ulong)GenericDataElement.DataTypeEnum.Environmental, 5)
                .Bits(1, 1).Bits(550, 10).Bits(1, 1).Bits(45, 7).Bits(1, 1).Variable(15, 7).Bits(0, 1)
                .Bits(0, 1).Bits(0, 1).Bits(0, 1)
                .Variable((ulong)GenericDataElement.DataTypeEnum.BatteryStatus, 5)
                .Bits(1, 1).Bits(270, 9).Bits(0, 1).Bits(1, 1).Variable(1, 3).Bits(0, 1)
                .Variable(0, 5).ToArray();

            Assert.True(LxBleAdvert.TryBuild(bytes, out var advert));
            var generic = Assert.IsType<GenericDataAdvert>(advert);
            Assert.Equal(4, generic.DataIndex);
            Assert.Equal(3, generic.DataElements.Count);
            Assert.Equal(LxBleAdvert.FlagsEnum.TamperIssue, Assert.IsType<FlagDataElement>(generic.DataElements[0]).Flags);
            var environment = Assert.IsType<EnvironmentalDataElement>(generic.DataElements[1]);
            Assert.Equal(25f, environment.CurrentTemperature_C.Value, 3);
            Assert.Equal(45, environment.CurrentHumidity_rhp);
            Assert.Equal(23.5f, environment.MinTemperature_C.Value, 3);
            Assert.Null(environment.MaxTemperature_C);
            var battery = Assert.IsType<BatteryStatusDataElement>(generic.DataElements[2]);
            Assert.Equal(3.7f, battery.BatteryVoltage_V.Value, 3);
            Assert.Null(battery.RailVoltage_V);
            Assert.Equal(BatteryStatusDataElement.ChargeStatusEnum.Charging, battery.ChargeStatus);
        }

        [Fact]
        public void AccelerometerElementWithoutOrientationLeavesTheAxesZero()
        {
            var bytes = Header(0x0638, LxBleAdvert.RevisionEnum.LX_GenericData)
                .Bits(4, 3).Address(Address).Bits(15, 4)
                .Variable((ulong)GenericDataElement.DataTypeEnum.Accelerometer, 5)
                .Bits(0, 1).Bits(1, 1).Bits(10, 5).Bits(0, 1).Bits(0, 1).Bits(0, 1).Bits(0, 1)
                .Variable(0, 5).ToArray();

            Assert.True(LxBleAdvert.TryBuild(bytes, out var advert));
            // The element writes a 0 bit, a 1 bit, 10 in 5 bits and four 0 bits. It is expected
            // back as the only element, with x, y and z all 0.
            var accelerometer = Assert.IsType<AccelerometerDataElement>(Assert.Single(((GenericDataAdvert)advert).DataElements));
            Assert.Equal(new[] { 0f, 0f, 0f }, new[] { accelerometer.x_g, accelerometer.y_g, accelerometer.z_g });
        }

        [Fact]
        public void UnknownHeaderOrTooShortPayloadIsNotAnAdvert()
        {
            // There are three refusals: a four-byte payload whose header matches no layout, a
            // discovery header and count with no address, and a single byte.
            Assert.False(LxBleAdvert.TryBuild(new byte[] { 0x4C, 0x00, 0x02, 0x15 }, out var advert));
            Assert.Null(advert);
            var discoveryWithoutAddress = Header(0x0638, LxBleAdvert.RevisionEnum.LX_Discovery).Bits(3, 3).ToArray();
            Assert.False(LxBleAdvert.TryBuild(discoveryWithoutAddress, out advert));
            Assert.False(LxBleAdvert.TryBuild(new byte[] { 0x38 }, out advert));
        }

        [Fact]
        public void ManufacturingInfoDecodesNormalOtaAndCatM1Frames()
        {
            // The normal frame is expected to give version v3, a hybrid tracker with this address,
            // 3 button presses, battery 9 and error flags 0x02.
            var info = ManufacturingInfo.Generate(new byte[] { 0x38, 0x06, 0x43, 0x66, 0x55, 0x44, 0x33, 0x22, 0x11, 0x96, 0x02 });
            Assert.Equal("v3", info.Version);
            Assert.Equal(TrackerType.HybridTracker, info.TrackerType);
            Assert.Equal("11:22:33:44:55:66", info.MacAddress);
            Assert.Equal(3, info.ButtonPresses);
            Assert.Equal(9, info.BatteryLevel);
            Assert.Equal((TrackerErrorFlags)0x02, info.ErrorFlags);

            // This frame holds the address bytes in printed order and is read as OTA mode with the
            // old address.
            var ota = ManufacturingInfo.Generate(new byte[] { 0x5D, 0x00, 0x11, 0x22, 0x33, 0x44, 0x55, 0x66 });
            Assert.True(ota.IsOTAMode);
            Assert.Equal("11:22:33:44:55:66", ota.OldMacAddress);

            var catm1 = ManufacturingInfo.Generate(new byte[] { 0x45, 0x01, 0xE1, 0, 0, 0, 0, 0, 0, 0 });
            Assert.Equal(TrackerType.CATM1, catm1.TrackerType);
            Assert.Equal((TrackerErrorFlags)0, catm1.ErrorFlags);

            // A three-byte frame and null input both give null.
            Assert.Null(ManufacturingInfo.Generate(new byte[] { 0x38, 0x06, 0x43 }));
            Assert.Null(ManufacturingInfo.Generate(null));
        }

        [Fact]
        public void WiFiRecordsDecodeAndShortRecordsAreRefused()
        {
            // This eleven-byte record is expected to give index 3, BSSID AA-BB-CC-DD-EE-FF,
            // channel 6, a secure used network, RSSI -111 and SSID Ho. An eight-byte record gives
            // null.
            var record = new byte[] { 3, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0xFF, 0x56, 0x91, (byte)'H', (byte)'o' };
            var wifi = WiFiGateway.InitWithBytes(record);
            Assert.Equal(3, wifi.Index);
            Assert.Equal("AA-BB-CC-DD-EE-FF", wifi.BSSID);
            Assert.Equal(6, wifi.Channel);
            Assert.True(wifi.IsSecure);
            Assert.True(wifi.IsUsed);
            Assert.Equal(-111, wifi.Rssi);
            Assert.Equal("Ho", wifi.SSID);
            Assert.Null(WiFiGateway.InitWithBytes(new byte[8]));

            // The Nortenor reader gives the same RSSI for the full record. Of two eight-byte
            // records, it refuses the one starting with 1 and reads HomeNet from the one starting
            // with 2 followed by text.
            Assert.Equal(-111, WiFiGateway.InitWithBytesForNortenor(record).Rssi);
            Assert.Null(WiFiGateway.InitWithBytesForNortenor(new byte[] { 1, 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0xFF, 0x56 }));
            Assert.Equal("HomeNet", WiFiGateway.InitWithBytesForNortenor(new byte[] { 2, (byte)'H', (byte)'o', (byte)'m', (byte)'e', (byte)'N', (byte)'e', (byte)'t' }).SSID);
        }
    }
}
