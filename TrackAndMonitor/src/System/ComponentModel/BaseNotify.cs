/*
 * Extension for change notification: stores a new value through ref and raises PropertyChanged,
 * skipping both when the values are equal unless forceRefresh is set.
 */
using System.Collections.Generic;

namespace System.ComponentModel
{
    public static class BaseNotify
    {
        public static bool SetProperty<T>(this PropertyChangedEventHandler handler,object sender, ref T currentValue, T newValue, [Runtime.CompilerServices.CallerMemberName]string propertyName = "",bool forceRefresh=false)
        {
            if (!forceRefresh)
                if (EqualityComparer<T>.Default.Equals(currentValue, newValue))
                    return false;

            currentValue = newValue;

            // With no subscribers the value is still stored and true is returned.
            handler?.Invoke(sender, new PropertyChangedEventArgs(propertyName));
            return true;
        }

    }
}
