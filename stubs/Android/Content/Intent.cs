// Stand-in for Android's Android.Content (Mono.Android): Intent (action, data, the class it names, flags and
// extras), IntentFilter and ComponentName.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Android.OS;

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000
    }

    public class Intent : Java.Lang.Object, IParcelable
    {
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionPackageDataCleared = "android.intent.action.PACKAGE_DATA_CLEARED";

        private readonly Dictionary<string, object> _extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>An explicit intent for a class of the app (receiver, service or activity).</summary>
        public Intent(Context packageContext, Type type)
        {
            Component = new ComponentName(packageContext.PackageName, type.FullName);
            ComponentType = type;
        }

        /// <summary>A copy, extras included.</summary>
        internal Intent(Intent original)
        {
            Action = original.Action;
            Data = original.Data;
            Component = original.Component;
            ComponentType = original.ComponentType;
            Flags = original.Flags;
            Package = original.Package;
            PutExtras(original);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; private set; }

        internal ComponentName Component { get; private set; }

        internal Type ComponentType { get; private set; }

        internal ActivityFlags Flags { get; private set; }

        internal string Package { get; set; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetComponent(ComponentName component)
        {
            Component = component;
            // Clearing the type means a broadcast whose component was set this way goes to the
            // receivers whose filters match, not to the named class, unlike Android, where an
            // explicit component alone receives it.
            ComponentType = null;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public virtual Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, long value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, IParcelable value) => Put(name, value);

        public virtual int GetIntExtra(string name, int defaultValue)
        {
            return _extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;
        }

        public long GetLongExtra(string name, long defaultValue) => _extras.TryGetValue(name, out var value) && value is long l ? l : defaultValue;

        public string GetStringExtra(string name) => _extras.TryGetValue(name, out var value) ? value as string : null;

        public Java.Lang.Object GetParcelableExtra(string name) => _extras.TryGetValue(name, out var value) ? value as Java.Lang.Object : null;

        public IList GetParcelableArrayListExtra(string name) => _extras.TryGetValue(name, out var value) ? value as IList : null;

        /// <summary>Sets an extra of any kind (a parcelable list, the services' results).</summary>
        internal Intent Put(string name, object value)
        {
            lock (_extras) _extras[name] = value;
            return this;
        }

        internal void PutExtras(Intent src)
        {
            lock (src._extras)
                foreach (var extra in src._extras) Put(extra.Key, extra.Value);
        }

        /// <summary>Same action, data, class and package (extras aside): PendingIntents match on this.</summary>
        internal bool FilterEquals(Intent other) => Action == other.Action && Data?.ToString() == other.Data?.ToString()
            && Component?.ToString() == other.Component?.ToString() && Package == other.Package;

        /// <summary>
        /// Gives only the action, data and class name joined by spaces, unlike Android's "Intent {
        /// act=... }" form.
        /// </summary>
        public override string ToString() => string.Join(" ", new[] { Action, Data?.ToString(), Component?.ClassName }.Where(p => p != null));
    }

    public class IntentFilter : Java.Lang.Object
    {
        private readonly List<string> _actions = new List<string>();

        public IntentFilter()
        {
        }

        public IntentFilter(string action)
        {
            _actions.Add(action);
        }

        public void AddAction(string action) => _actions.Add(action);

        /// <summary>
        /// Only the action is tested in this stub; Android's IntentFilter also checks categories
        /// and the data scheme and type.
        /// </summary>
        internal virtual bool Matches(Intent intent) => _actions.Contains(intent.Action);
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string pkg, string cls)
        {
            PackageName = pkg;
            ClassName = cls;
        }

        internal string PackageName { get; }

        internal string ClassName { get; }

        public override string ToString() => $"{PackageName}/{ClassName}";
    }
}
