// Stand-in for Android's views (Mono.Android: Android.Views, Android.Widget, Android.Text,
// Android.Views.InputMethods, Android.Graphics(.Drawables), Android.Util.Log) and the support library
// views the renderers look for (BottomNavigationView, ContextCompat). Views keep their state and raise
// their events; nothing is drawn.
using System;
using System.Collections.Generic;
using System.IO;

namespace Android.Views
{
    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3 }

    public sealed class MotionEvent : Java.Lang.Object
    {
        readonly float x;
        public MotionEvent(MotionEventActions action, float x) { Action = action; this.x = x; }
        public MotionEventActions Action { get; }
        public float GetX() => x;
    }

    public interface IMenuItem : Android.Runtime.IJavaObject
    {
        int ItemId { get; }
    }

    public class View : Java.Lang.Object
    {
        public View(Android.Content.Context context) { Context = context; }
        public Android.Content.Context Context { get; }
        public ViewGroup Parent { get; internal set; }
        /// <summary>
        /// Unlike Android, where a view is 0 by 0 until it is laid out, this stub gives every view
        /// a fixed 1080 by 120 from the start.
        /// </summary>
        public int Width { get; set; } = 1080;
        public int Height { get; set; } = 120;
        public int PaddingRight { get; set; }
        public Android.Graphics.Drawables.Drawable Background { get; set; } = new Android.Graphics.Drawables.Drawable();
        /// <summary>
        /// This stub always gives null, including while the view is attached, whereas Android gives
        /// an attached view its window's token.
        /// </summary>
        public Android.OS.IBinder WindowToken => null;
        public bool HasFocus { get; private set; }

        public event EventHandler<FocusChangeEventArgs> FocusChange;
        /// <summary>The text device sends views no touches, so the listener is never called.</summary>
        public void SetOnTouchListener(IOnTouchListener l) { }

        public bool RequestFocus() { SetFocus(true); return true; }
        public void ClearFocus() { SetFocus(false); }
        void SetFocus(bool focus)
        {
            if (HasFocus == focus) return;
            HasFocus = focus;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(focus));
        }

        protected virtual void OnAttachedToWindow() { }
        protected virtual void OnDetachedFromWindow() { }
        internal void AttachedToWindow(bool attached) { if (attached) OnAttachedToWindow(); else OnDetachedFromWindow(); if (this is ViewGroup g) foreach (var c in g.Children) c.AttachedToWindow(attached); }

        public interface IOnTouchListener : Android.Runtime.IJavaObject
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }
    }

    public class ViewGroup : View
    {
        readonly List<View> children = new List<View>();
        public ViewGroup(Android.Content.Context context) : base(context) { }
        public int ChildCount => children.Count;
        public View GetChildAt(int index) => index >= 0 && index < children.Count ? children[index] : null;
        internal IList<View> Children => children;
        /// <summary>
        /// Unlike Android, which throws an IllegalStateException when the child already has a
        /// parent, this stub first takes the child out of its old parent and then adds it here.
        /// </summary>
        public virtual void AddView(View child) { child.Parent?.RemoveView(child); children.Add(child); child.Parent = this; }
        public virtual void RemoveView(View child) { if (children.Remove(child)) child.Parent = null; }
    }
}

namespace Android.Views.InputMethods
{
    [Flags]
    public enum ImeAction { ImeNull = 0, Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7 }

    /// <summary>The soft keyboard (the device types without one: there is nothing to hide).</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool HideSoftInputFromWindow(Android.OS.IBinder windowToken, int flags) => false;
    }
}

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(string text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public string Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }
}

namespace Android.Widget
{
    public class TextView : Android.Views.View
    {
        public TextView(Android.Content.Context context) : base(context) { }
        string text = "";
        readonly Android.Graphics.Drawables.Drawable[] compound = new Android.Graphics.Drawables.Drawable[4];

        public string Text
        {
            get => text;
            set
            {
                var old = text; text = value ?? "";
                if (old != text) TextChanged?.Invoke(this, new Android.Text.TextChangedEventArgs(text, 0, old.Length, text.Length));
            }
        }
        public string Hint { get; set; }
        public Android.Graphics.Typeface Typeface { get; set; }
        public float TextSize { get; set; } = 14;
        public Android.Views.InputMethods.ImeAction ImeOptions { get; set; }
        public string ImeActionLabel { get; private set; }
        /// <summary>
        /// The action id is ignored in this stub; Android keeps it as the view's ImeActionId.
        /// </summary>
        public void SetImeActionLabel(string label, Android.Views.InputMethods.ImeAction actionId) { ImeActionLabel = label; }

        public event EventHandler<Android.Text.TextChangedEventArgs> TextChanged;

        EventHandler<EditorActionEventArgs> editorAction;
        /// <summary>As in Xamarin.Android the event stands for the view's one editor-action listener: a handler added replaces the one before.</summary>
        public event EventHandler<EditorActionEventArgs> EditorAction { add { editorAction = value; } remove { if (editorAction == value) editorAction = null; } }

        /// <summary>The keyboard's action key pressed: true when a listener handled it.</summary>
        public bool OnEditorAction(Android.Views.InputMethods.ImeAction actionCode)
        {
            var h = editorAction;
            if (h == null) return false;
            var args = new EditorActionEventArgs(true, actionCode);
            h(this, args);
            return args.Handled;
        }

        public Android.Graphics.Drawables.Drawable[] GetCompoundDrawables() => (Android.Graphics.Drawables.Drawable[])compound.Clone();
        public void SetCompoundDrawablesWithIntrinsicBounds(Android.Graphics.Drawables.Drawable left, Android.Graphics.Drawables.Drawable top, Android.Graphics.Drawables.Drawable right, Android.Graphics.Drawables.Drawable bottom)
        { compound[0] = left; compound[1] = top; compound[2] = right; compound[3] = bottom; }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, Android.Views.InputMethods.ImeAction actionId) { Handled = handled; ActionId = actionId; }
            public bool Handled { get; set; }
            public Android.Views.InputMethods.ImeAction ActionId { get; }
        }
    }

    public enum ToastLength { Short = 0, Long = 1 }

    /// <summary>A short message at the bottom of the screen: the device shows it once.</summary>
    public class Toast : Java.Lang.Object
    {
        readonly string text;
        Toast(string text) { this.text = text; }
        /// <summary>
        /// The context and duration are ignored in this stub.
        /// </summary>
        public static Toast MakeText(Android.Content.Context context, string text, ToastLength duration) => new Toast(text);
        /// <summary>
        /// Unlike Android, nothing appears for a time; the text is only recorded once for the
        /// device to read.
        /// </summary>
        public void Show() => AndroidStandIn.Dialogs.Toast(text);
    }

    public class EditText : TextView
    {
        public EditText(Android.Content.Context context) : base(context) { }
        /// <summary>
        /// This stub does nothing, whereas Android moves the cursor to that index.
        /// </summary>
        public void SetSelection(int index) { }
    }
}

namespace Android.Graphics
{
    public struct Color
    {
        public Color(int argb) { ToArgb = argb; }
        public int ToArgb { get; }
        public static Color Black => new Color(unchecked((int)0xFF000000));
    }

    public class PorterDuff : Java.Lang.Object
    {
        public enum Mode { Clear, Src, Dst, SrcOver, DstOver, SrcIn, DstIn, SrcOut, DstOut, SrcAtop, DstAtop, Xor, Darken, Lighten, Multiply, Screen, Add, Overlay }
    }

    public class Typeface : Java.Lang.Object
    {
        Typeface(string source) { Source = source; }
        public string Source { get; }

        /// <summary>Loads a font from the app's assets; a missing file throws, as on Android.</summary>
        public static Typeface CreateFromAsset(Android.Content.Res.AssetManager mgr, string path)
        {
            if (!File.Exists(Android.Content.Res.AssetManager.PathOf(path))) throw new Java.Lang.RuntimeException("Font asset not found " + path);
            return new Typeface(path);
        }
    }
}

namespace Android.Graphics.Drawables
{
    public class Drawable : Java.Lang.Object
    {
        public Drawable() { }
        internal Drawable(int resourceId) { ResourceId = resourceId; }
        public int ResourceId { get; }
        /// <summary>
        /// The base Android Drawable reports -1 for a drawable with no intrinsic size; this stub
        /// reports 48 by default.
        /// </summary>
        public int IntrinsicWidth { get; set; } = 48;
        public Color? ColorFilter { get; private set; }
        /// <summary>
        /// This stub keeps only the color and ignores the blend mode, whereas Android applies the
        /// filter with that mode.
        /// </summary>
        public void SetColorFilter(Color color, PorterDuff.Mode mode) { ColorFilter = color; }
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
        public float Density { get; set; }
    }

    public enum LogPriority { Verbose = 2, Debug = 3, Info = 4, Warn = 5, Error = 6, Assert = 7 }

    /// <summary>The device log: written to the file logcat.txt in the app's data folder.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg) => WriteLine(LogPriority.Debug, tag, msg);
        public static int Error(string tag, string msg) => WriteLine(LogPriority.Error, tag, msg);
        public static int Warn(string tag, string msg) => WriteLine(LogPriority.Warn, tag, msg);

        static readonly object gate = new object();
        public static int WriteLine(LogPriority priority, string tag, string msg)
        {
            var line = $"{DateTime.Now:HH:mm:ss.fff} {priority.ToString()[0]}/{tag}: {msg}";
            try { lock (gate) File.AppendAllText(Path.Combine(AndroidStandIn.Host.DataDir, "logcat.txt"), line + Environment.NewLine); } catch (IOException) { }
            return line.Length;
        }
    }
}

namespace Android.Support.V4.Content
{
    public class ContextCompat : Java.Lang.Object
    {
        /// <summary>The drawable with that id (nothing is drawn; the drawable carries its id and size).</summary>
        public static Android.Graphics.Drawables.Drawable GetDrawable(Android.Content.Context context, int id) => new Android.Graphics.Drawables.Drawable(id);
    }
}

namespace Android.Support.V4.View
{
    /// <summary>Present so that `using Android.Support.V4.View;` resolves; no member of it is called.</summary>
    public class ViewCompat : Java.Lang.Object { }
}

namespace Android.Support.Design.Internal
{
    /// <summary>Present so that `using Android.Support.Design.Internal;` resolves; no member of it is called.</summary>
    public class BottomNavigationMenuView : Android.Views.ViewGroup { public BottomNavigationMenuView(Android.Content.Context c) : base(c) { } }
}

namespace Android.Support.Design.Widget
{
    public enum LabelVisibilityMode { LabelVisibilityAuto = -1, LabelVisibilitySelected = 0, LabelVisibilityLabeled = 1, LabelVisibilityUnlabeled = 2 }

    /// <summary>The bottom tab bar. Selecting the selected item again tells the reselect listener.</summary>
    public class BottomNavigationView : Android.Views.ViewGroup
    {
        public BottomNavigationView(Android.Content.Context context) : base(context) { }
        public LabelVisibilityMode LabelVisibilityMode { get; set; } = LabelVisibilityMode.LabelVisibilityAuto;
        public int SelectedItemId { get; set; }
        IOnNavigationItemReselectedListener reselected;
        public void SetOnNavigationItemReselectedListener(IOnNavigationItemReselectedListener listener) { reselected = listener; }

        /// <summary>A tap on the item with that id: selecting it, or telling the reselect listener when it is already selected. True when it changed the selection.</summary>
        public bool TapItem(int itemId)
        {
            if (itemId == SelectedItemId) { reselected?.OnNavigationItemReselected(new MenuItem(itemId)); return false; }
            SelectedItemId = itemId;
            return true;
        }

        sealed class MenuItem : Java.Lang.Object, Android.Views.IMenuItem { public MenuItem(int id) { ItemId = id; } public int ItemId { get; } }

        public interface IOnNavigationItemReselectedListener : Android.Runtime.IJavaObject
        {
            void OnNavigationItemReselected(Android.Views.IMenuItem item);
        }
    }
}

namespace Org.Json
{
    /// <summary>A JSON object, parsed from its text.</summary>
    public class JSONObject : Java.Lang.Object
    {
        readonly Newtonsoft.Json.Linq.JObject values;
        public JSONObject(string json)
        {
            try { values = Newtonsoft.Json.Linq.JObject.Parse(json); }
            catch (Newtonsoft.Json.JsonException e) { throw new JSONException(e.Message); }
        }
        public string GetString(string name)
        {
            var v = values[name];
            if (v == null || v.Type == Newtonsoft.Json.Linq.JTokenType.Null) throw new JSONException("No value for " + name);
            return v.Type == Newtonsoft.Json.Linq.JTokenType.String ? (string)v : v.ToString(Newtonsoft.Json.Formatting.None);
        }
        public override string ToString() => values.ToString(Newtonsoft.Json.Formatting.None);
    }

    public class JSONException : Java.Lang.Exception { public JSONException(string message) : base(message) { } }
}
