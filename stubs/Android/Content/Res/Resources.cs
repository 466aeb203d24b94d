// Stand-in for Android's Android.Content.Res.Resources (Mono.Android): the installed app's resources. A
// colour id is looked up by name in the app's generated Resource class, and its value in the res/values
// files installed with the app (Resources/values/*.xml beside it).
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using AndroidStub;

namespace Android.Content.Res
{
    public sealed class Resources : Java.Lang.Object
    {
        internal static readonly Resources Instance = new Resources();

        private Resources()
        {
        }

        /// <summary>The colour as ARGB.</summary>
        internal int GetColor(int id)
        {
            var name = Phone.AppTypes().Where(t => t.Name == "Color" && t.DeclaringType?.Name == "Resource")
                .SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static))
                .FirstOrDefault(f => f.FieldType == typeof(int) && (int)f.GetValue(null) == id)?.Name;
            var folder = Path.Combine(AppContext.BaseDirectory, "Resources", "values");
            var value = Directory.Exists(folder) ? Directory.GetFiles(folder, "*.xml")
                .SelectMany(f => XDocument.Load(f).Root.Elements("color"))
                .FirstOrDefault(e => (string)e.Attribute("name") == name)?.Value.Trim() : null;
            if (name == null || value == null) throw new NotFoundException($"Resource ID #0x{id:x}");
            var hex = value.TrimStart('#');
            return (int)uint.Parse(hex.Length == 6 ? "FF" + hex : hex, NumberStyles.HexNumber);
        }

        internal class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }
}
