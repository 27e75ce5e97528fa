// Stand-in for Plugin.CurrentActivity: holds the activity the app's lifecycle callbacks last reported.
using System;

namespace Plugin.CurrentActivity
{
    /// <summary>
    /// Activity is a plain settable slot: nothing in this stub tracks activity lifecycle.
    /// </summary>
    public interface ICurrentActivity
    {
        global::Android.App.Activity Activity { get; set; }
    }

    public static class CrossCurrentActivity
    {
        static readonly Lazy<ICurrentActivity> implementation = new Lazy<ICurrentActivity>(() => new CurrentActivityImplementation());
        public static ICurrentActivity Current => implementation.Value;
    }

    public class CurrentActivityImplementation : ICurrentActivity
    {
        public global::Android.App.Activity Activity { get; set; }
    }
}
