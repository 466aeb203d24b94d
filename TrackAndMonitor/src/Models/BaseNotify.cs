/*
 * Lets models announce property changes: the generic overload passes the event, sender, backing
 * field, new value and name to a static SetProperty helper, while the string overload raises the
 * event itself.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
#pragma warning disable CS8618
namespace TrackAndMonitor.Models
{
    public class BaseNotify : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        internal bool SetPropertyChanged<T>(ref T currentValue, T newValue, [CallerMemberName] string propertyName = "", bool forceRefresh = false)
        {
            return global::System.ComponentModel.BaseNotify.SetProperty(PropertyChanged, this, ref currentValue, newValue, propertyName, forceRefresh);
        }

        internal void SetPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null, so raising it is skipped.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
#pragma warning restore CS8618
