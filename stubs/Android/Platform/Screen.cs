// Stand-in for what the phone's screen shows of the Forms platform: the pages on top, the renderers made
// for them, the dialogs (Page.DisplayAlert/DisplayActionSheet, and any other stand-in's dialogs) and toasts.
// The stand-in device reads the screen from here and sends its taps here.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace AndroidStandIn
{
    public static class Screen
    {
        internal static FormsAppCompatActivity Activity { get; set; }
        static Xamarin.Forms.Platform.Android.AppCompat.Platform Platform => Activity?.Platform;

        /// <summary>The top modal page, else the main page.</summary>
        public static Page TopPage => Platform?.CurrentRoot;

        static readonly List<Page> pagesOver = new List<Page>();
        /// <summary>The page put over the app's window last (a popup), or null.</summary>
        public static Page PageOver { get { lock (pagesOver) return pagesOver.LastOrDefault(); } }

        /// <summary>A page put over the app's window (as a popup plugin adds it to the activity's content): its renderers are made and it is laid out.</summary>
        public static void ShowOver(Page page)
        {
            lock (pagesOver) pagesOver.Add(page);
            Platform?.Show(page);
        }

        /// <summary>A page put over the window goes away: its renderers are disposed.</summary>
        public static void RemoveOver(Page page)
        {
            lock (pagesOver) pagesOver.Remove(page);
            Platform?.Destroy(page);
        }

        static readonly ConditionalWeakTable<Element, IVisualElementRenderer> renderers = new ConditionalWeakTable<Element, IVisualElementRenderer>();
        internal static void Remember(Element e, IVisualElementRenderer r) { renderers.Remove(e); renderers.Add(e, r); }
        internal static void Forget(Element e, IVisualElementRenderer r) { if (renderers.TryGetValue(e, out var cur) && cur == r) renderers.Remove(e); }
        /// <summary>The renderer the platform made for an element on the screen, if any.</summary>
        public static IVisualElementRenderer RendererOf(Element e) => e != null && renderers.TryGetValue(e, out var r) ? r : null;

        /// <summary>A tap on a tab header.</summary>
        public static void TapTab(TabbedPage tabs, int index)
        {
            if (RendererOf(tabs) is Xamarin.Forms.Platform.Android.AppCompat.TabbedPageRenderer r) r.TapTab(index);
            else if (index >= 0 && index < tabs.Children.Count) tabs.CurrentPage = tabs.Children[index];
        }

        /// <summary>Typing into an entry: it takes focus, gets the text, and the keyboard's action key is pressed.</summary>
        public static void Type(InputView input, string text)
        {
            Focus(input);
            if (RendererOf(input) is EntryRenderer er && er.Control != null && input is Entry)
            {
                er.Control.Text = text;
                if (!er.Control.OnEditorAction(er.Control.ImeOptions)) ((Entry)input).SendCompleted();
            }
            else
            {
                input.Text = text;
                if (input is Entry entry) entry.SendCompleted();
                else if (input is Editor editor) editor.SendCompleted();
            }
            Unfocus(input);
        }

        static VisualElement focusedView;

        /// <summary>A tap on a text box: it takes the focus (the one that had it loses it).</summary>
        public static void Focus(VisualElement v)
        {
            if (focusedView != null && focusedView != v) SetFocused(focusedView, false);
            if (RendererOf(v) is EntryRenderer er && er.Control != null) er.Control.RequestFocus();
            SetFocused(v, true);
        }

        /// <summary>A view gives up the focus.</summary>
        public static void Unfocus(VisualElement v)
        {
            if (RendererOf(v) is EntryRenderer er && er.Control != null && er.Control.HasFocus) er.Control.ClearFocus();
            SetFocused(v, false);
        }

        static void SetFocused(VisualElement v, bool focused)
        {
            var key = typeof(VisualElement).GetField("IsFocusedPropertyKey", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic)?.GetValue(null) as BindablePropertyKey;
            if (key != null && v.IsFocused != focused) v.SetValueFromRenderer(key, focused);
            focusedView = focused ? v : (focusedView == v ? null : focusedView);
        }
    }

    /// <summary>A dialog on the screen (an alert or an action sheet): its buttons, and what a tap on one does.</summary>
    public sealed class Dialog
    {
        public Dialog(string title, string message, IEnumerable<string> buttons, Action<string> answer, string cancel = null)
        {
            Title = title; Message = message; Buttons = buttons.Where(b => b != null).ToList(); this.answer = answer; Cancel = cancel;
        }
        public string Title { get; }
        public string Message { get; }
        public IReadOnlyList<string> Buttons { get; }
        /// <summary>The answer the back button gives (the dialog is cancelled).</summary>
        public string Cancel { get; }
        readonly Action<string> answer;
        internal void Answer(string button) => answer(button);
    }

    /// <summary>The dialogs and toasts on the screen.</summary>
    public static class Dialogs
    {
        static readonly List<Dialog> shown = new List<Dialog>();
        static readonly List<string> toasts = new List<string>();

        /// <summary>The dialog on top, or null.</summary>
        public static Dialog Top { get { lock (shown) return shown.LastOrDefault(); } }

        public static void Show(Dialog dialog) { lock (shown) shown.Add(dialog); }
        internal static void Clear() { lock (shown) shown.Clear(); lock (toasts) toasts.Clear(); }

        /// <summary>A tap on a dialog's button: the dialog closes and gives that answer.</summary>
        public static void Answer(Dialog dialog, string button)
        {
            lock (shown) if (!shown.Remove(dialog)) return;
            dialog.Answer(button);
        }

        /// <summary>The back button on a dialog cancels it.</summary>
        public static void Cancel(Dialog dialog) => Answer(dialog, dialog.Cancel);

        /// <summary>A short message shown for a moment at the bottom of the screen.</summary>
        public static void Toast(string text) { lock (toasts) toasts.Add(text); }
        /// <summary>The toasts shown since last asked.</summary>
        public static IList<string> TakeToasts() { lock (toasts) { var t = toasts.ToList(); toasts.Clear(); return t; } }

        static bool subscribed;
        internal static void Subscribe(object owner)
        {
            if (subscribed) return;
            subscribed = true;
            MessagingCenter.Subscribe<Page, AlertArguments>(owner, Page.AlertSignalName, (page, args) =>
            {
                var buttons = new List<string>();
                if (args.Accept != null) buttons.Add(args.Accept);
                if (args.Cancel != null) buttons.Add(args.Cancel);
                Show(new Dialog(args.Title, args.Message, buttons, b => args.SetResult(b != null && b == args.Accept && args.Accept != null), args.Cancel));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(owner, Page.ActionSheetSignalName, (page, args) =>
            {
                var buttons = new List<string>();
                if (args.Destruction != null) buttons.Add(args.Destruction);
                buttons.AddRange(args.Buttons ?? Enumerable.Empty<string>());
                if (args.Cancel != null) buttons.Add(args.Cancel);
                Show(new Dialog(args.Title, null, buttons, b => args.SetResult(b), args.Cancel));
            });
        }
    }
}
