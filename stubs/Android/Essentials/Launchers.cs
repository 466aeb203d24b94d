// Stand-in for Xamarin.Essentials' PhoneDialer, Email, Browser and Launcher: the phone prints what it opens.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using AndroidStub;

namespace Xamarin.Essentials
{
    public static class PhoneDialer
    {
        public static void Open(string number) => Phone.Show($"Dialer: {number}");
    }

    public class EmailMessage
    {
        public List<string> To { get; set; } = new List<string>();
    }

    public static class Email
    {
        public static Task ComposeAsync(EmailMessage message)
        {
            Phone.Show($"E-mail composer: to {string.Join(", ", message.To)}");
            return Task.CompletedTask;
        }
    }

    public enum BrowserLaunchMode
    {
        SystemPreferred
    }

    public static class Browser
    {
        /// <summary>
        /// The launch mode is ignored here, unlike Essentials, where it picks an in-app or an
        /// external browser.
        /// </summary>
        public static Task OpenAsync(Uri uri, BrowserLaunchMode launchMode)
        {
            Phone.Show($"Browser: {uri}");
            return Task.CompletedTask;
        }
    }

    public static class Launcher
    {
        public static Task OpenAsync(Uri uri)
        {
            Phone.Show($"Opens: {uri}");
            return Task.CompletedTask;
        }
    }
}
