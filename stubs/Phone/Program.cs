// Stand-in for the phone: it starts the app the way Android does (the launcher activity that the app's
// manifest names) and then reads device events, one per line, from standard input. Each event is handed
// to the phone (AndroidStub.Phone), and the phone prints what the device shows or does.
using System;
using System.Linq;
using Android.Gms.Location;
using AndroidStub;

namespace PhoneStub
{
    /// <summary>
    /// Unlike a real device, where sensors, radios and the user produce events, every event here is
    /// a command line typed on standard input, and any exception a command throws is printed as a
    /// "phone:" line and the loop goes on.
    /// </summary>
    public static class Program
    {
        private static readonly string[] Help =
        {
            "js <bridge method> [arg]             the web page calls jsBridge",
            "advert <mac> <rssi> <hex manufacturer data> [service uuid...]",
            "location <lat> <lon> [accuracy] [speed] [mock]   mock: from a mock location app",
            "motion walking|running|vehicle|bicycle|foot|still|unknown   activity recognition detects it",
            "gps|bluetooth|network|powersave on|off",
            "permission <name> granted|denied     camera, location, phone, storage or android.permission.*",
            "scan <text> <format>                 the camera sees a code (QR_CODE, CODE_128, ...)",
            "answer <button text>                 to the alert or system screen on screen",
            "tap <text, name or image file>   type <text>   on the page on screen",
            "page <script> <value>                the web page answers value to the script (e.g. page isSmbUser() true)",
            "background   foreground   time <minutes>   broadcast <action> [data]   screen   quit",
        };

        public static void Main()
        {
            Phone.LaunchApp();
            Phone.Settle();
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                    continue;
                if (words[0] == "quit")
                    break;
                try
                {
                    if (!Handle(words[0], words.Skip(1).ToArray(), line.Trim().Substring(words[0].Length).Trim()))
                        Console.WriteLine(string.Join(Environment.NewLine, Help));
                }
                catch (Exception e)
                {
                    Console.WriteLine($"phone: {e.Message}");
                }
                Phone.Settle();
            }
        }

        private static bool Handle(string command, string[] args, string rest)
        {
            switch (command)
            {
                case "js":
                    return Report(Phone.CallPage("jsBridge", args[0], args.Skip(1).Take(1).ToArray()), $"the page has no jsBridge.{args[0]}");
                case "advert":
                    Phone.Advertise(args[0], int.Parse(args[1]), Convert.FromHexString(args[2]), args.Skip(3).ToArray());
                    return true;
                case "location":
                    // A fix without those words gets a fixed accuracy of 10 and no speed, where a
                    // real device reports what it measured.
                    Phone.SetLocation(double.Parse(args[0]), double.Parse(args[1]), args.Length > 2 ? float.Parse(args[2]) : 10f, args.Length > 3 ? float.Parse(args[3]) : (float?)null, args.Length > 4 && args[4] == "mock");
                    return true;
                case "motion":
                    Phone.SetMotion(Motion(args[0]));
                    return true;
                case "page":
                    Phone.PageAnswers[args[0]] = args[1];
                    return true;
                case "gps":
                    Phone.SetGps(On(args));
                    return true;
                case "bluetooth":
                    Phone.SetBluetooth(On(args));
                    return true;
                case "network":
                    Phone.SetNetwork(On(args));
                    return true;
                case "powersave":
                    Phone.SetPowerSaveMode(On(args));
                    return true;
                case "permission":
                    foreach (var name in Permissions(args[0]))
                        Phone.SetPermission(name, args[1] == "granted");
                    return true;
                case "scan":
                    return Report(Phone.Scan(args[0], args[1]), "no scanner is looking");
                case "answer":
                    return Report(Phone.Answer(rest), $"nothing on screen has the button {rest}");
                case "tap":
                    return Report(Phone.Tap(rest), $"nothing on screen to tap named {rest}");
                case "type":
                    return Report(Phone.Type(rest), "no entry on screen");
                case "background":
                case "foreground":
                    Phone.SetForeground(command == "foreground");
                    return true;
                case "time":
                    Phone.AdvanceTime(TimeSpan.FromMinutes(double.Parse(args[0])));
                    return true;
                case "broadcast":
                    Phone.Broadcast(args[0], args.Length > 1 ? args[1] : null);
                    return true;
                case "screen":
                    foreach (var text in Phone.Screen())
                        Console.WriteLine(text);
                    return true;
            }
            return false;
        }

        private static bool On(string[] args) => args[0] == "on";

        private static int Motion(string name)
        {
            switch (name)
            {
                case "walking": return DetectedActivity.Walking;
                case "running": return DetectedActivity.Running;
                case "vehicle": return DetectedActivity.InVehicle;
                case "bicycle": return DetectedActivity.OnBicycle;
                case "foot": return DetectedActivity.OnFoot;
                case "still": return DetectedActivity.Still;
                case "unknown": return DetectedActivity.Unknown;
                default: throw new ArgumentException($"no motion {name}");
            }
        }

        private static string[] Permissions(string name)
        {
            switch (name)
            {
                case "camera": return new[] { "android.permission.CAMERA" };
                case "location": return new[] { "android.permission.ACCESS_COARSE_LOCATION", "android.permission.ACCESS_FINE_LOCATION", "android.permission.ACCESS_BACKGROUND_LOCATION" };
                case "phone": return new[] { "android.permission.READ_PHONE_STATE" };
                case "storage": return new[] { "android.permission.READ_EXTERNAL_STORAGE", "android.permission.WRITE_EXTERNAL_STORAGE" };
                default: return new[] { name };
            }
        }

        private static bool Report(bool done, string otherwise)
        {
            if (!done)
                Console.WriteLine($"phone: {otherwise}");
            return true;
        }
    }
}
