// Stand-in for the Android host (Mono.Android): the base types every other stand-in builds on.
using System;

namespace Java.Lang
{
    public class Object : IDisposable
    {
        public Object() { }
        public Object(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) { }
        public IntPtr Handle => IntPtr.Zero;
        public void Dispose() { }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }
}

namespace Android.OS
{
    public class Bundle : Java.Lang.Object { }
}

namespace Android.Content
{
    public class Context : Java.Lang.Object { }
    public class Intent : Java.Lang.Object { }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object { }
}

namespace Android.App
{
    public class Activity : Android.Content.Context { }
    public class Application : Android.Content.Context { }
}
