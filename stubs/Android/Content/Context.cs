// Stand-in for Android.Content.Context and Android.Content.Intent (Mono.Android): the app's context with its
// data folder, preferences, system services and display, and the Intent that starts other apps' activities.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace Android.Content
{
    public class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string InputMethodService = "input_method";

        private static readonly Dictionary<string, SharedPreferences> _preferences = new();
        private static readonly Content.Res.Resources _resources = new();
        private static readonly ContentResolver _contentResolver = new();
        private static readonly PM.PackageManager _packageManager = new();
        private static readonly ClipboardManager _clipboard = new();
        private static readonly Views.InputMethods.InputMethodManager _inputMethodManager = new();

        /// <summary>
        /// The app's private data folder: the package's folder under the user's local application data
        /// (where NorreTo.PlatformServices.FileStorage keeps the app's files too).
        /// </summary>
        public static string DataDirectory { get; } = CreateDataDirectory();

        private static string CreateDataDirectory()
        {
            // Kept under the user's local application data folder, which is created if missing,
            // instead of the private storage Android gives the app.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "com.draritia.matchsolitaire");
            Directory.CreateDirectory(path);
            return path;
        }

        public virtual Context ApplicationContext => App.Application.Context;

        /// <summary>
        /// Always a fixed name here; Android reports the package name from the app's manifest.
        /// </summary>
        public string PackageName => "com.draritia.matchsolitaire";

        public PM.PackageManager PackageManager => _packageManager;

        public Content.Res.Resources Resources => _resources;

        public ContentResolver ContentResolver => _contentResolver;

        public Java.IO.File CacheDir
        {
            get
            {
                string path = Path.Combine(DataDirectory, "cache");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        /// <summary>A named string store kept in a file under the data folder, so it survives restarts.</summary>
        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode)
        {
            lock (_preferences)
            {
                if (!_preferences.TryGetValue(name, out SharedPreferences preferences))
                {
                    // The mode argument is ignored; Android stores each set as an XML file under
                    // shared_prefs, while here it is a Base64 text file.
                    preferences = new SharedPreferences(Path.Combine(DataDirectory, "shared_prefs", name + ".txt"));
                    _preferences.Add(name, preferences);
                }
                return preferences;
            }
        }

        /// <summary>
        /// Only the clipboard and input method services exist here; every other name gives null,
        /// including names Android would serve.
        /// </summary>
        public Java.Lang.Object GetSystemService(string name) => name switch
        {
            ClipboardService => _clipboard,
            InputMethodService => _inputMethodManager,
            _ => null,
        };

        /// <summary>
        /// Any id gives a drawable here; Android throws when the id names no drawable resource.
        /// </summary>
        public Graphics.Drawables.Drawable GetDrawable(int id) => new Graphics.Drawables.Drawable(id);

        /// <summary>What leaves the app is printed on standard output.</summary>
        public virtual void StartActivity(Intent intent)
        {
            // Nothing is started and nothing is thrown here; Android throws
            // ActivityNotFoundException when no app handles the intent.
            ArgumentNullException.ThrowIfNull(intent);
            Console.WriteLine($"[android] startActivity: {intent}");
        }
    }

    public enum FileCreationMode
    {
        Private = 0,
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        NoHistory = 0x40000000,
        MultipleTask = 0x8000000,
        ClearWhenTaskReset = 0x80000,
        NewDocument = 0x80000,
    }

    public class ContentResolver : Java.Lang.Object
    {
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionChooser = "android.intent.action.CHOOSER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraIntent = "android.intent.extra.INTENT";

        private readonly Dictionary<string, object> _extras = new();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Net.Uri uri)
        {
            Action = action;
            Data = uri;
        }

        public string Action { get; set; }

        public Net.Uri Data { get; set; }

        public string Type { get; set; }

        public ActivityFlags Flags { get; set; }

        public ClipData ClipData { get; set; }

        public IReadOnlyDictionary<string, object> Extras => _extras;

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetDataAndType(Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, string[] value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent PutExtra(string name, OS.IParcelable value)
        {
            _extras[name] = value;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            Intent chooser = new Intent(ActionChooser);
            chooser._extras[ExtraIntent] = target;
            if (title != null)
            {
                chooser._extras[ExtraTitle] = title;
            }
            return chooser;
        }

        /// <summary>Action, data, type, flags and extras, as Android prints an intent (extras in full).</summary>
        public override string ToString()
        {
            StringBuilder text = new StringBuilder("Intent {");
            if (Action != null) text.Append(" act=").Append(Action);
            if (Data != null) text.Append(" dat=").Append(Data);
            if (Type != null) text.Append(" typ=").Append(Type);
            // Android's own Intent.toString shows only "(has extras)"; listing the extras' values
            // is particular to this stub.
            if (Flags != 0) text.Append(" flg=0x").Append(((int)Flags).ToString("x", CultureInfo.InvariantCulture));
            if (_extras.Count > 0)
            {
                text.Append(" extras={")
                    .Append(string.Join(", ", _extras.Select(kv => kv.Key + "=" + (kv.Value is string[] values ? "[" + string.Join(", ", values) + "]" : kv.Value))))
                    .Append('}');
            }
            return text.Append(" }").ToString();
        }
    }

    public class ClipboardManager : Java.Lang.Object
    {
        private readonly object _sync = new();
        private ClipData _primaryClip;

        public bool HasPrimaryClip
        {
            get { lock (_sync) return _primaryClip != null; }
        }

        public ClipData PrimaryClip
        {
            get { lock (_sync) return _primaryClip; }
            set
            {
                lock (_sync) _primaryClip = value;
                // What is copied is shown on standard output, as an intent that leaves the app is.
                var item = value?.ItemCount > 0 ? value.GetItemAt(0) : null;
                Console.WriteLine($"[android] clipboard: {item?.Text ?? item?.Uri?.ToString()}");
            }
        }
    }

    public class ClipData : Java.Lang.Object
    {
        private readonly List<Item> _items = new();

        private ClipData(string label, Item item)
        {
            Label = label;
            _items.Add(item);
        }

        public string Label { get; }

        public int ItemCount => _items.Count;

        public Item GetItemAt(int index) => _items[index];

        public static ClipData NewPlainText(string label, string text) => new ClipData(label, new Item(text, null));

        public static ClipData NewRawUri(string label, Net.Uri uri) => new ClipData(label, new Item(null, uri));

        public class Item : Java.Lang.Object
        {
            public Item(string text, Net.Uri uri)
            {
                Text = text;
                Uri = uri;
            }

            public string Text { get; }

            public Net.Uri Uri { get; }
        }
    }

    public interface ISharedPreferences : IDisposable
    {
        ISharedPreferencesEditor Edit();

        string GetString(string key, string defValue);
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        bool Commit();
    }

    /// <summary>Preferences file: one line per key, key and value Base64-encoded, separated by a tab.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _values = new();

        public SharedPreferences(string path)
        {
            _path = path;
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] parts = line.Split('\t');
                    if (parts.Length == 2)
                    {
                        _values[Decode(parts[0])] = Decode(parts[1]);
                    }
                }
            }
        }

        private static string Encode(string value) => Convert.ToBase64String(Encoding.UTF8.GetBytes(value));

        private static string Decode(string value) => Encoding.UTF8.GetString(Convert.FromBase64String(value));

        public ISharedPreferencesEditor Edit() => new Editor(this);

        public string GetString(string key, string defValue)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out string value) ? value : defValue;
            }
        }

        private bool Apply(Dictionary<string, string> puts, HashSet<string> removals)
        {
            lock (_values)
            {
                foreach (string key in removals)
                {
                    _values.Remove(key);
                }
                foreach (var put in puts)
                {
                    _values[put.Key] = put.Value;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(_path));
                File.WriteAllLines(_path, _values.Select(kv => Encode(kv.Key) + "\t" + Encode(kv.Value)));
            }
            return true;
        }

        private sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly Dictionary<string, string> _puts = new();
            private readonly HashSet<string> _removals = new();

            public Editor(SharedPreferences owner)
            {
                _owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                _puts[key] = value;
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                _removals.Add(key);
                return this;
            }

            public bool Commit() => _owner.Apply(_puts, _removals);
        }
    }
}

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        public Util.DisplayMetrics DisplayMetrics { get; } = new Util.DisplayMetrics();
    }
}

namespace Android.Content.PM
{
    public enum PackageInfoFlags : long
    {
        None = 0,
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>
        /// Any package name gives an info object here; Android throws
        /// PackageManager.NameNotFoundException for a package that is not installed.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, global::Android.Content.PM.PackageInfoFlags flags) => new PackageInfo(packageName);

        public PackageInfo GetPackageInfo(string packageName, PackageManager.PackageInfoFlags flags) => new PackageInfo(packageName);

        public sealed class PackageInfoFlags : Java.Lang.Object
        {
            private PackageInfoFlags(long value)
            {
                Value = value;
            }

            public long Value { get; }

            public static PackageInfoFlags Of(long value) => new PackageInfoFlags(value);
        }
    }

    public class PackageInfo : Java.Lang.Object
    {
        public PackageInfo(string packageName)
        {
            PackageName = packageName;
        }

        public string PackageName { get; }

        /// <summary>Kept stable: the game compares it with the version it stored on its last start.</summary>
        public string VersionName => "1.0.0";
    }

    [Flags]
    public enum ConfigChanges
    {
        Keyboard = 0x10,
        KeyboardHidden = 0x20,
        Orientation = 0x80,
        ScreenLayout = 0x100,
        UiMode = 0x200,
        ScreenSize = 0x400,
        SmallestScreenSize = 0x800,
        FontScale = 0x40000000,
    }

    public enum ScreenOrientation
    {
        FullSensor = 10,
    }

    public enum LaunchMode
    {
        SingleInstance = 3,
    }
}
