using System.Threading.Tasks;
using AndroidStub;

namespace TrackAndMonitor.Tests.Sdk
{
    internal static class NotifyInTurnExtension
    {
        /// <summary>Sends a list as a tracker does, one notification per connection event (50 ms apart).</summary>
        public static void NotifyInTurn(this BleDevice device, string characteristic, params byte[][] values)
        {
            Task.Run(async () =>
            {
                foreach (var value in values)
                {
                    device.Notify(characteristic, value);
                    await Task.Delay(50);
                }
            });
        }
    }
}
