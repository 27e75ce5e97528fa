// Stand-in for the Android host (Mono.Android): the base types every other stand-in builds on
// (Java.Lang.Object and the boxed Java values, the JNI runtime bits, Bundle, Intent, Context,
// Resources, Configuration, Activity, Application, Service).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Java.Lang
{
    /// <summary>Base of every Java-side object. Primitive .NET values convert to it implicitly, as in Xamarin.Android.</summary>
    public class Object : IDisposable, Android.Runtime.IJavaObject
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        /// <summary>
        /// Always IntPtr.Zero in this stub; in Xamarin.Android it is the JNI reference to the
        /// object's Java peer.
        /// </summary>
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { Dispose(true); }
        /// <summary>
        /// Does nothing here, while Xamarin.Android releases the Java reference.
        /// </summary>
        protected virtual void Dispose(bool disposing) { }

        public static implicit operator Object(bool value) => new Boolean(value);
        public static implicit operator Object(int value) => new Integer(value);
        public static implicit operator Object(long value) => new Long(value);
        public static implicit operator Object(float value) => new Float(value);
        public static implicit operator Object(double value) => new Double(value);
        public static implicit operator Object(string value) => value == null ? null : new String(value);

        public static explicit operator bool(Object value) => Convert.ToBoolean(Android.Runtime.JavaValues.ToNet(value));
        public static explicit operator int(Object value) => Convert.ToInt32(Android.Runtime.JavaValues.ToNet(value));
        public static explicit operator long(Object value) => Convert.ToInt64(Android.Runtime.JavaValues.ToNet(value));
        public static explicit operator double(Object value) => Convert.ToDouble(Android.Runtime.JavaValues.ToNet(value));
        public static explicit operator string(Object value) => value?.ToString();
    }

    /// <summary>A boxed Java value (Boolean, Integer, Long, Float, Double, String); convertible like the .NET value it holds.</summary>
    public abstract class JavaValue : Object, IConvertible, IComparable
    {
        protected JavaValue(object value) { NetValue = value; }
        internal object NetValue { get; }
        public override string ToString() => Convert.ToString(NetValue, System.Globalization.CultureInfo.InvariantCulture);
        public override bool Equals(object obj) => obj is JavaValue v ? Equals(NetValue, v.NetValue) : Equals(NetValue, obj);
        public override int GetHashCode() => NetValue.GetHashCode();
        public int CompareTo(object obj) => ((IComparable)NetValue).CompareTo(obj is JavaValue v ? v.NetValue : obj);
        IConvertible C => (IConvertible)NetValue;
        public TypeCode GetTypeCode() => C.GetTypeCode();
        public bool ToBoolean(IFormatProvider p) => C.ToBoolean(p);
        public byte ToByte(IFormatProvider p) => C.ToByte(p);
        public char ToChar(IFormatProvider p) => C.ToChar(p);
        public DateTime ToDateTime(IFormatProvider p) => C.ToDateTime(p);
        public decimal ToDecimal(IFormatProvider p) => C.ToDecimal(p);
        public double ToDouble(IFormatProvider p) => C.ToDouble(p);
        public short ToInt16(IFormatProvider p) => C.ToInt16(p);
        public int ToInt32(IFormatProvider p) => C.ToInt32(p);
        public long ToInt64(IFormatProvider p) => C.ToInt64(p);
        public sbyte ToSByte(IFormatProvider p) => C.ToSByte(p);
        public float ToSingle(IFormatProvider p) => C.ToSingle(p);
        public string ToString(IFormatProvider p) => C.ToString(p);
        public object ToType(Type t, IFormatProvider p) => C.ToType(t, p);
        public ushort ToUInt16(IFormatProvider p) => C.ToUInt16(p);
        public uint ToUInt32(IFormatProvider p) => C.ToUInt32(p);
        public ulong ToUInt64(IFormatProvider p) => C.ToUInt64(p);
    }

    public sealed class Boolean : JavaValue { public Boolean(bool value) : base(value) { } public bool BooleanValue() => (bool)NetValue; }
    public abstract class Number : JavaValue
    {
        protected Number(object value) : base(value) { }
        public int IntValue() => Convert.ToInt32(NetValue);
        public long LongValue() => Convert.ToInt64(NetValue);
        public double DoubleValue() => Convert.ToDouble(NetValue);
    }
    public sealed class Integer : Number { public Integer(int value) : base(value) { } }
    public sealed class Long : Number { public Long(long value) : base(value) { } }
    public sealed class Float : Number { public Float(float value) : base(value) { } }
    public sealed class Double : Number { public Double(double value) : base(value) { } }
    public sealed class String : JavaValue { public String(string value) : base(value ?? "") { } }

    public interface IIterable : Android.Runtime.IJavaObject
    {
        Java.Util.IIterator Iterator();
    }

    public class Throwable : System.Exception, Android.Runtime.IJavaObject
    {
        public Throwable() { }
        public Throwable(string message) : base(message) { }
        public Throwable(string message, System.Exception inner) : base(message, inner) { }
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { }
    }
    public class Exception : Throwable
    {
        public Exception() { }
        public Exception(string message) : base(message) { }
        public Exception(string message, System.Exception inner) : base(message, inner) { }
    }
    public class RuntimeException : Exception
    {
        public RuntimeException() { }
        public RuntimeException(string message) : base(message) { }
    }
}

namespace Java.IO
{
    /// <summary>Present so that `using Java.IO;` resolves; no member of it is called.</summary>
    public interface ISerializable : Android.Runtime.IJavaObject { }
}

namespace Java.Util
{
    public interface IIterator : Android.Runtime.IJavaObject
    {
        bool HasNext { get; }
        Java.Lang.Object Next();
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    public interface IJavaObject : IDisposable
    {
        IntPtr Handle { get; }
    }

    public static class Extensions
    {
        /// <summary>Casts a Java object to another Java type; throws when it is not one.</summary>
        public static TResult JavaCast<TResult>(this IJavaObject instance) where TResult : class, IJavaObject
        {
            if (instance == null) return null;
            // Succeeds only when the .NET object already is TResult. Xamarin.Android checks the
            // Java-side type and can wrap the same Java object in a new proxy of the requested
            // type, so a cast that works on a device can throw here.
            if (instance is TResult r) return r;
            throw new InvalidCastException($"Unable to convert instance of type '{instance.GetType().FullName}' to type '{typeof(TResult).FullName}'.");
        }
    }

    /// <summary>Converts Java objects to the .NET values they hold.</summary>
    public static class JavaValues
    {
        /// <summary>The .NET value a Java object holds: bool, int, long, float, double, string, or the object itself.</summary>
        public static object ToNet(Java.Lang.Object value) => value is Java.Lang.JavaValue v ? v.NetValue : value;
    }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        public void PutString(string key, string value) { values[key] = value; }
        public string GetString(string key) => values.TryGetValue(key, out var v) ? v as string : null;
    }

    /// <summary>A window token.</summary>
    public interface IBinder : Android.Runtime.IJavaObject { }
}

namespace Android.Content
{
    [Flags]
    public enum ActivityFlags { NewTask = 0x10000000, ClearTop = 0x04000000, SingleTop = 0x20000000 }

    public class Context : Java.Lang.Object
    {
        public const string InputMethodService = "input_method";

        public Context() { }
        public Context(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public virtual Android.Content.Res.Resources Resources => Android.Content.Res.Resources.App;
        public virtual Android.Content.Res.AssetManager Assets => Android.Content.Res.AssetManager.App;
        public virtual string PackageName => Android.Content.Res.Resources.PackageNameOfApp;
        public string GetString(int resId) => Resources.GetString(resId);

        public virtual Java.Lang.Object GetSystemService(string name)
        {
            switch (name)
            {
                // Only the input method service is returned; every other name gives null, unlike
                // Android, which also answers names such as "window".
                case InputMethodService: return new Android.Views.InputMethods.InputMethodManager();
                default: return null;
            }
        }
    }

    public class Intent : Java.Lang.Object
    {
        public Intent() { }
        public Intent(string action) { Action = action; }
        /// <summary>
        /// The context is ignored and the class is kept as a .NET Type, while Android's Intent
        /// records a ComponentName.
        /// </summary>
        public Intent(Context packageContext, Type type) { Component = type; }
        public string Action { get; set; }
        /// <summary>The activity class the intent names, if any.</summary>
        public Type Component { get; }
        public ActivityFlags Flags { get; private set; }
        public Android.OS.Bundle Extras { get; } = new Android.OS.Bundle();
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent PutExtra(string name, string value) { Extras.PutString(name, value); return this; }
        public string GetStringExtra(string name) => Extras.GetString(name);
    }
}

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges { Orientation = 0x80, ScreenLayout = 0x100, UiMode = 0x200, ScreenSize = 0x400, SmallestScreenSize = 0x800, Locale = 0x4, Keyboard = 0x10, KeyboardHidden = 0x20 }
    public enum ScreenOrientation { Unspecified = -1, Landscape = 0, Portrait = 1, User = 2, Behind = 3, Sensor = 4, Nosensor = 5 }
}

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    public class Configuration : Java.Lang.Object
    {
        /// <summary>
        /// Portrait unless code sets it; Android fills this in from the device.
        /// </summary>
        public Orientation Orientation { get; set; } = Orientation.Portrait;
    }

    /// <summary>
    /// The app's resources: files under Resources/ in the app's folder, named by the fields of the app's
    /// generated Resource class (found by reflection: a class named Resource with nested Raw/String/... classes).
    /// </summary>
    public class Resources : Java.Lang.Object
    {
        internal static readonly Resources App = new Resources();
        internal static string PackageNameOfApp => AndroidStandIn.Host.AppAssembly?.GetName().Name ?? "app";

        static Type ResourceClass(string kind)
        {
            var asm = AndroidStandIn.Host.AppAssembly;
            var candidates = asm != null ? new[] { asm } : AppDomain.CurrentDomain.GetAssemblies();
            foreach (var a in candidates)
            {
                foreach (var t in AndroidStandIn.Host.TypesOf(a))
                    if (t.Name == "Resource" && !t.IsNested)
                    {
                        var nested = t.GetNestedType(kind, BindingFlags.Public | BindingFlags.NonPublic);
                        if (nested != null) return nested;
                    }
            }
            return null;
        }

        /// <summary>The name of the Resource.{kind} field holding the id, or null.</summary>
        public static string NameOf(string kind, int id)
        {
            var t = ResourceClass(kind);
            var f = t?.GetFields(BindingFlags.Public | BindingFlags.Static).FirstOrDefault(x => x.FieldType == typeof(int) && (int)x.GetValue(null) == id);
            return f?.Name;
        }

        /// <summary>The phone's screen: 1080 x 1920 pixels at 2.625 pixels per dp.</summary>
        public Android.Util.DisplayMetrics DisplayMetrics { get; } = new Android.Util.DisplayMetrics { WidthPixels = 1080, HeightPixels = 1920, Density = 2.625f };

        static string Folder => Path.Combine(AndroidStandIn.Host.AppDir, "Resources");

        public Stream OpenRawResource(int id)
        {
            var name = NameOf("Raw", id) ?? throw new NotFoundException("Resource ID #0x" + id.ToString("x"));
            var dir = Path.Combine(Folder, "raw");
            var file = Directory.Exists(dir) ? Directory.GetFiles(dir).FirstOrDefault(f => Path.GetFileNameWithoutExtension(f) == name) : null;
            if (file == null) throw new NotFoundException("File res/raw/" + name + " from resource ID #0x" + id.ToString("x"));
            return File.OpenRead(file);
        }

        public string GetString(int id)
        {
            var name = NameOf("String", id) ?? throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
            var file = Path.Combine(Folder, "values", "strings.xml");
            if (File.Exists(file))
            {
                var s = XDocument.Load(file).Root?.Elements("string").FirstOrDefault(e => (string)e.Attribute("name") == name);
                if (s != null) return s.Value;
            }
            throw new NotFoundException("String resource ID #0x" + id.ToString("x"));
        }

        /// <summary>The id of the Resource.{defType} field named name (defType such as "drawable", "raw", "string"), or 0.</summary>
        public int GetIdentifier(string name, string defType, string defPackage)
        {
            // defPackage is ignored and name is looked up only as a bare field name, whereas
            // Android searches the given package and also accepts the "package:type/name" form.
            var kind = defType.Length == 0 ? defType : char.ToUpperInvariant(defType[0]) + defType.Substring(1);
            var f = ResourceClass(kind)?.GetField(name, BindingFlags.Public | BindingFlags.Static);
            return f != null && f.FieldType == typeof(int) ? (int)f.GetValue(null) : 0;
        }

        public class NotFoundException : Java.Lang.RuntimeException
        {
            public NotFoundException(string message) : base(message) { }
        }
    }

    /// <summary>The app's assets: files under Assets/ in the app's folder.</summary>
    public class AssetManager : Java.Lang.Object
    {
        internal static readonly AssetManager App = new AssetManager();
        internal static string PathOf(string name) => Path.Combine(AndroidStandIn.Host.AppDir, "Assets", name);
        public Stream Open(string fileName)
        {
            var p = PathOf(fileName);
            // A missing asset throws Java.Lang.Exception here, whereas Android throws
            // Java.IO.FileNotFoundException, so a catch for that type or for IOException would not
            // see it.
            if (!File.Exists(p)) throw new Java.Lang.Exception(fileName);
            return File.OpenRead(p);
        }
    }
}

namespace Android.App
{
    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public class Activity : Android.Content.Context
    {
        public Activity() { }
        public Activity(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) : base(handle, transfer) { }

        public Application Application { get; internal set; }
        public Android.Content.Intent Intent { get; internal set; } = new Android.Content.Intent();

        /// <summary>
        /// Does nothing in this stub; Android applies the theme to the activity.
        /// </summary>
        public virtual void SetTheme(int resid) { }

        protected internal virtual void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            // Android also throws SuperNotCalledException when an override skips this base call;
            // this stub does not check.
            Application?.Dispatch(c => c.OnActivityCreated(this, savedInstanceState));
        }
        protected internal virtual void OnStart() { Application?.Dispatch(c => c.OnActivityStarted(this)); }
        protected internal virtual void OnResume() { Application?.Dispatch(c => c.OnActivityResumed(this)); }
        protected internal virtual void OnPause() { Application?.Dispatch(c => c.OnActivityPaused(this)); }
        protected internal virtual void OnStop() { Application?.Dispatch(c => c.OnActivityStopped(this)); }
        protected internal virtual void OnDestroy() { Application?.Dispatch(c => c.OnActivityDestroyed(this)); }
        protected internal virtual void OnNewIntent(Android.Content.Intent intent) { }

        /// <summary>With nothing of its own to go back to, the activity finishes: the device closes the app.</summary>
        public virtual void OnBackPressed() { Finish(); }
        public virtual void Finish() { AndroidStandIn.Host.ActivityFinished(this); }

        protected internal virtual void OnActivityResult(int requestCode, Result resultCode, Android.Content.Intent data) { }
        public virtual void OnConfigurationChanged(Android.Content.Res.Configuration newConfig) { }

        /// <summary>Starts the activity the intent names; what it answers comes back through OnActivityResult.</summary>
        public virtual void StartActivityForResult(Android.Content.Intent intent, int requestCode) => AndroidStandIn.Host.StartActivity(this, intent, requestCode);
    }

    public class Application : Android.Content.Context
    {
        public Application() { }
        public Application(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }

        /// <summary>The application's context, set when Android creates the application.</summary>
        public static Android.Content.Context Context { get; internal set; }

        public virtual void OnCreate() { }
        public virtual void OnTerminate() { }

        readonly List<IActivityLifecycleCallbacks> callbacks = new List<IActivityLifecycleCallbacks>();
        public void RegisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { if (callback != null) callbacks.Add(callback); }
        public void UnregisterActivityLifecycleCallbacks(IActivityLifecycleCallbacks callback) { callbacks.Remove(callback); }
        internal void Dispatch(Action<IActivityLifecycleCallbacks> call) { foreach (var c in callbacks.ToArray()) call(c); }

        public interface IActivityLifecycleCallbacks : Android.Runtime.IJavaObject
        {
            void OnActivityCreated(Activity activity, Android.OS.Bundle savedInstanceState);
            void OnActivityDestroyed(Activity activity);
            void OnActivityPaused(Activity activity);
            void OnActivityResumed(Activity activity);
            void OnActivitySaveInstanceState(Activity activity, Android.OS.Bundle outState);
            void OnActivityStarted(Activity activity);
            void OnActivityStopped(Activity activity);
        }
    }

    public class Service : Android.Content.Context
    {
        public Service() { }
        public Service(IntPtr javaReference, Android.Runtime.JniHandleOwnership transfer) : base(javaReference, transfer) { }
        public virtual void OnCreate() { }
    }
}
