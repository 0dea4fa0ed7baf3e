// Stand-in of Android.Content (Mono.Android): Context, ContextWrapper, Intent, ActivityFlags, and of Android.Content.PM
// (PackageManager, package info, the manifest enums) and Android.Content.Res (Resources, Configuration,
// ColorStateList). A context starts activities and services through ActivityThread, the device's side of the app.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";

        public abstract Resources Resources { get; }

        public abstract PackageManager PackageManager { get; }

        public abstract string PackageName { get; }

        public abstract Context ApplicationContext { get; }

        public abstract object GetSystemService(string name);

        public abstract void StartActivity(Intent intent);

        public abstract ComponentName StartService(Intent service);

        public abstract bool StopService(Intent service);
    }

    public class ContextWrapper : Context
    {
        public ContextWrapper()
        {
        }

        public ContextWrapper(Context baseContext) => BaseContext = baseContext;

        public Context BaseContext { get; internal set; }

        public override Resources Resources => ActivityThread.Resources;

        public override PackageManager PackageManager => ActivityThread.PackageManager;

        public override string PackageName => ActivityThread.PackageName;

        public override Context ApplicationContext => ActivityThread.Application;

        /// <summary>
        /// Only the notification service name gives a manager here; any other name gives null,
        /// whereas Android also returns services for other names.
        /// </summary>
        public override object GetSystemService(string name)
            => name == NotificationService ? ActivityThread.NotificationManager : null;

        /// <summary>
        /// These overrides go to the device's ActivityThread and ignore BaseContext, unlike
        /// Android's ContextWrapper, which forwards each call to its base context.
        /// </summary>
        public override void StartActivity(Intent intent) => ActivityThread.StartActivity(this, intent);

        public override ComponentName StartService(Intent service) => ActivityThread.StartService(service);

        public override bool StopService(Intent service) => ActivityThread.StopService(service);
    }

    public sealed class ComponentName : Java.Lang.Object
    {
        public ComponentName(string packageName, string className)
        {
            PackageName = packageName;
            ClassName = className;
        }

        public string PackageName { get; }

        public string ClassName { get; }

        /// <summary>
        /// Android's ComponentName.toString wraps this in "ComponentInfo{...}"; the bare
        /// "package/class" form here is what Android gives from flattenToString.
        /// </summary>
        public override string ToString() => PackageName + "/" + ClassName;
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
        SingleTop = 0x20000000
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionView = "android.intent.action.VIEW";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";

        readonly Dictionary<string, object> extras = new Dictionary<string, object>();

        public Intent()
        {
        }

        public Intent(string action) => Action = action;

        public Intent(string action, Android.Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        /// <summary>
        /// The package context is ignored and only the type is kept, whereas Android sets the
        /// component from the context's package and the class.
        /// </summary>
        public Intent(Context packageContext, Type type) => ComponentType = type;

        public string Action { get; set; }

        public Android.Net.Uri Data { get; set; }

        public ActivityFlags Flags { get; set; }

        public ISet<string> Categories { get; } = new HashSet<string>();

        /// <summary>The class the intent names (an explicit intent), or null.</summary>
        public Type ComponentType { get; set; }

        /// <summary>A copy of the extras, or null when the intent has none (as on Android).</summary>
        public Bundle Extras
        {
            get
            {
                if (extras.Count == 0)
                    return null;
                var bundle = new Bundle();
                foreach (var pair in extras)
                {
                    // An int extra is stored as its string in this bundle, so reading it back as
                    // an int fails, unlike Android, where the bundle keeps the int.
                    if (pair.Value is bool b)
                        bundle.PutBoolean(pair.Key, b);
                    else
                        bundle.PutString(pair.Key, pair.Value?.ToString());
                }
                return bundle;
            }
        }

        public Intent PutExtra(string name, string value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, bool value)
        {
            extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, int value)
        {
            extras[name] = value;
            return this;
        }

        public string GetStringExtra(string name) => extras.TryGetValue(name, out var value) ? value as string : null;

        public bool GetBooleanExtra(string name, bool defaultValue)
            => extras.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;

        public int GetIntExtra(string name, int defaultValue)
            => extras.TryGetValue(name, out var value) && value is int i ? i : defaultValue;

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            Categories.Add(category);
            return this;
        }

        public Intent SetData(Android.Net.Uri data)
        {
            Data = data;
            return this;
        }

        /// <summary>
        /// Android prints flags in hex, lists categories and shows only "(has extras)"; this stub
        /// prints flag names and every extra's value, and omits categories.
        /// </summary>
        public override string ToString()
        {
            var parts = new List<string>();
            if (Action != null)
                parts.Add("act=" + Action);
            if (Data != null)
                parts.Add("dat=" + Data);
            if (ComponentType != null)
                parts.Add("cmp=" + ComponentType.Name);
            if (Flags != 0)
                parts.Add("flg=" + Flags);
            if (extras.Count > 0)
                parts.Add("extras={" + string.Join(", ", extras.Select(e => e.Key + "=" + e.Value)) + "}");
            return "Intent { " + string.Join(" ", parts) + " }";
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1
    }

    [Flags]
    public enum ConfigChanges
    {
        Orientation = 0x80,
        ScreenSize = 0x400
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
        SingleTask = 2,
        SingleInstance = 3
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0
    }

    [Flags]
    public enum PackageInfoFlags
    {
        Activities = 1,
        Signatures = 64
    }

    public class Signature : Java.Lang.Object
    {
        readonly byte[] bytes;

        public Signature(byte[] bytes) => this.bytes = bytes;

        public byte[] ToByteArray() => (byte[])bytes.Clone();
    }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; set; }

        public IList<Signature> Signatures { get; set; } = new List<Signature>();
    }

    public class PackageManager : Java.Lang.Object
    {
        public class NameNotFoundException : Util.AndroidException
        {
            public NameNotFoundException(string name)
                : base(name)
            {
            }
        }

        /// <summary>
        /// Only the app itself is installed on the device stand-in. Its build is not signed, so it has no signing
        /// certificates.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != ActivityThread.PackageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo { PackageName = packageName };
        }
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public float FontScale { get; set; } = 1;
    }

    public class Resources : Java.Lang.Object
    {
        public Configuration Configuration { get; private set; } = new Configuration();

        public Util.DisplayMetrics DisplayMetrics { get; private set; } = new Util.DisplayMetrics();

        public void UpdateConfiguration(Configuration config, Util.DisplayMetrics metrics)
        {
            Configuration = config;
            DisplayMetrics = metrics;
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
        ColorStateList(Graphics.Color color) => DefaultColor = color;

        public Graphics.Color DefaultColor { get; }

        public static ColorStateList ValueOf(Graphics.Color color) => new ColorStateList(color);
    }
}
