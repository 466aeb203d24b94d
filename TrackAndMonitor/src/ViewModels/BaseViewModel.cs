using System.Threading.Tasks;
using TrackAndMonitor.Interfaces;
using TrackAndMonitor.Models;
using Xamarin.Forms;

namespace TrackAndMonitor.ViewModels
{
    public class BaseViewModel : BaseNotify
    {
        /// <summary>
        /// Tells the user that battery saver limits background tracking; Settings opens the battery settings.
        /// </summary>
        public Task ShowPowerSaverEnabledPopup()
        {
            return AppContext.DialogHelper.ShowOkCancelActionDialog("Battery saver is on",
                "Eltera Track and Monitor cannot locate your assets in the background while battery saver is on. Please turn it off in Settings.",
                "Settings", "Cancel", () => DependencyService.Get<IPhoneSettings>().OpenBatterySettings());
        }
    }
}
