// Stand-in for Xamarin.Forms.Platform.Android's renderers: the base classes app renderers derive from
// (VisualElementRenderer, PageRenderer, ViewRenderer, LabelRenderer, EntryRenderer, the AppCompat
// TabbedPageRenderer and NavigationPageRenderer, PlatformEffect). A renderer is created for an element
// when the platform shows it, gets OnElementChanged, keeps its native view in step with the element,
// and is detached from the window and disposed when its page goes away.
using System;
using System.ComponentModel;
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xamarin.Forms.Platform.Android.AppCompat;

[assembly: ExportRenderer(typeof(Page), typeof(PageRenderer))]
[assembly: ExportRenderer(typeof(TabbedPage), typeof(TabbedPageRenderer))]
[assembly: ExportRenderer(typeof(NavigationPage), typeof(NavigationPageRenderer))]

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement) { OldElement = oldElement; NewElement = newElement; }
        public TElement NewElement { get; }
        public TElement OldElement { get; }
    }

    public class VisualElementChangedEventArgs : ElementChangedEventArgs<VisualElement>
    {
        public VisualElementChangedEventArgs(VisualElement oldElement, VisualElement newElement) : base(oldElement, newElement) { }
    }

    public interface IVisualElementRenderer : IRegisterable, IDisposable
    {
        VisualElement Element { get; }
        global::Android.Views.View View { get; }
        event EventHandler<VisualElementChangedEventArgs> ElementChanged;
        void SetElement(VisualElement element);
    }

    /// <summary>The native view group every renderer is.</summary>
    public class FormsViewGroup : global::Android.Views.ViewGroup
    {
        public FormsViewGroup(Context context) : base(context) { }
    }

    public abstract class VisualElementRenderer<TElement> : FormsViewGroup, IVisualElementRenderer, IEffectControlProvider where TElement : VisualElement
    {
        protected VisualElementRenderer(Context context) : base(context) { }

        public TElement Element { get; private set; }
        VisualElement IVisualElementRenderer.Element => Element;
        public global::Android.Views.View View => this;
        public global::Android.Views.ViewGroup ViewGroup => this;
        /// <summary>Whether the renderer creates its children's renderers itself.</summary>
        protected bool AutoPackage { get; set; } = true;

        public event EventHandler<VisualElementChangedEventArgs> ElementChanged;

        void IVisualElementRenderer.SetElement(VisualElement element) => SetElement((TElement)element);

        public void SetElement(TElement element)
        {
            var old = Element;
            if (old == element) return;
            if (old != null)
            {
                old.PropertyChanged -= OnElementPropertyChangedHandler;
                if (old.EffectControlProvider == this) old.EffectControlProvider = null;
            }
            Element = element;
            if (element != null)
            {
                element.IsPlatformEnabled = true;
                element.PropertyChanged += OnElementPropertyChangedHandler;
            }
            OnElementChanged(new ElementChangedEventArgs<TElement>(old, element));
            if (element != null) element.EffectControlProvider = this;
        }

        void OnElementPropertyChangedHandler(object sender, PropertyChangedEventArgs e) => OnElementPropertyChanged(sender, e);

        protected virtual void OnElementChanged(ElementChangedEventArgs<TElement> e)
            => ElementChanged?.Invoke(this, new VisualElementChangedEventArgs(e.OldElement, e.NewElement));

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e) { }

        /// <summary>The native view effects are attached to as Control.</summary>
        protected virtual global::Android.Views.View EffectControl => this;

        void IEffectControlProvider.RegisterEffect(Effect effect)
        {
            if (effect is PlatformEffect platformEffect)
            {
                platformEffect.SetContainer(this);
                platformEffect.SetControl(EffectControl);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && Element != null)
            {
                Element.PropertyChanged -= OnElementPropertyChangedHandler;
                if (Element.EffectControlProvider == this) Element.EffectControlProvider = null;
                AndroidStandIn.Screen.Forget(Element, this);
                Element = null;
            }
            base.Dispose(disposing);
        }
    }

    public class PageRenderer : VisualElementRenderer<Page>
    {
        public PageRenderer(Context context) : base(context) { }
    }

    public abstract class ViewRenderer<TView, TNativeView> : VisualElementRenderer<TView> where TView : View where TNativeView : global::Android.Views.View
    {
        protected ViewRenderer(Context context) : base(context) { }
        public TNativeView Control { get; private set; }
        protected override global::Android.Views.View EffectControl => (global::Android.Views.View)Control ?? this;
        protected virtual TNativeView CreateNativeControl() => default(TNativeView);
        protected void SetNativeControl(TNativeView control)
        {
            if (Control != null) RemoveView(Control);
            Control = control;
            if (control != null) AddView(control);
        }
    }

    public class LabelRenderer : ViewRenderer<Label, global::Android.Widget.TextView>
    {
        public LabelRenderer(Context context) : base(context) { }
        protected override global::Android.Widget.TextView CreateNativeControl() => new global::Android.Widget.TextView(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null) SetNativeControl(CreateNativeControl());
            UpdateText();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FormattedTextProperty.PropertyName || e.PropertyName == Label.FontSizeProperty.PropertyName)
                UpdateText();
        }

        void UpdateText()
        {
            if (Control == null || Element == null) return;
            // Formatted text is set here as one plain string, so each span's own font and color
            // are lost. Xamarin.Forms keeps that styling on the TextView.
            Control.Text = Element.FormattedText?.ToString() ?? Element.Text ?? "";
            Control.TextSize = (float)Element.FontSize;
        }
    }

    /// <summary>The native text box of an Entry.</summary>
    public class FormsEditText : global::Android.Widget.EditText
    {
        public FormsEditText(Context context) : base(context) { }
    }

    public class EntryRenderer : ViewRenderer<Entry, FormsEditText>
    {
        bool updating;
        public EntryRenderer(Context context) : base(context) { }
        protected override FormsEditText CreateNativeControl() => new FormsEditText(Context);

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null) return;
            if (Control == null)
            {
                var edit = CreateNativeControl();
                SetNativeControl(edit);
                edit.TextChanged += (s, a) =>
                {
                    if (updating || Element == null) return;
                    if (Element.Text != edit.Text) Element.SetValueFromRenderer(Entry.TextProperty, edit.Text);
                };
                // The keyboard's action key: the entry loses focus, the keyboard hides, Completed is raised.
                edit.EditorAction += (s, a) =>
                {
                    if (Element == null) return;
                    if (a.ActionId == global::Android.Views.InputMethods.ImeAction.Done) edit.ClearFocus();
                    Element.SendCompleted();
                };
            }
            UpdateText();
            Control.Hint = Element.Placeholder;
            // The action key is always Done here, whatever the entry's ReturnType. Xamarin.Forms
            // maps ReturnType to the matching keyboard action.
            Control.ImeOptions = global::Android.Views.InputMethods.ImeAction.Done;
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (Control == null || Element == null) return;
            if (e.PropertyName == Entry.TextProperty.PropertyName) UpdateText();
            else if (e.PropertyName == Entry.PlaceholderProperty.PropertyName) Control.Hint = Element.Placeholder;
        }

        void UpdateText()
        {
            var text = Element.Text ?? "";
            if (Control.Text == text) return;
            updating = true;
            try { Control.Text = text; } finally { updating = false; }
        }
    }

    public abstract class PlatformEffect : PlatformEffect<global::Android.Views.ViewGroup, global::Android.Views.View>
    {
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    /// <summary>
    /// The tabs: on the bottom (a bottom navigation bar under the page frame) or, by default, on top. A tap on
    /// the tab already selected goes to the bar's reselect listener.
    /// </summary>
    public class TabbedPageRenderer : VisualElementRenderer<TabbedPage>
    {
        global::Android.Views.ViewGroup layout;
        global::Android.Support.Design.Widget.BottomNavigationView bottomBar;

        public TabbedPageRenderer(Context context) : base(context) { AutoPackage = false; }

        bool IsBottom => Element != null && PlatformConfiguration.AndroidSpecific.TabbedPage.GetToolbarPlacement(Element) == PlatformConfiguration.AndroidSpecific.ToolbarPlacement.Bottom;

        protected override void OnElementChanged(ElementChangedEventArgs<TabbedPage> e)
        {
            base.OnElementChanged(e);
            if (e.NewElement == null || layout != null) return;
            layout = new global::Android.Views.ViewGroup(Context);
            if (IsBottom)
            {
                // a frame for the pages above the bar
                layout.AddView(new global::Android.Views.ViewGroup(Context));
                // The bottom bar gets no menu items for the pages here. Xamarin.Forms fills the
                // bar with one item per child, using each child's title and icon.
                bottomBar = new global::Android.Support.Design.Widget.BottomNavigationView(Context);
                layout.AddView(bottomBar);
                AddView(layout);
            }
            else
            {
                // the tab strip and the pager
                layout.AddView(new global::Android.Views.ViewGroup(Context));
                layout.AddView(new global::Android.Views.ViewGroup(Context));
                AddView(layout);
            }
            SyncSelection();
        }

        protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnElementPropertyChanged(sender, e);
            if (e.PropertyName == nameof(TabbedPage.CurrentPage)) SyncSelection();
        }

        void SyncSelection()
        {
            if (bottomBar != null && Element?.CurrentPage != null) bottomBar.SelectedItemId = Element.Children.IndexOf(Element.CurrentPage);
        }

        /// <summary>A tap on the tab header at that index.</summary>
        internal void TapTab(int index)
        {
            if (Element == null || index < 0 || index >= Element.Children.Count) return;
            if (bottomBar != null)
            {
                if (bottomBar.TapItem(index)) Element.CurrentPage = Element.Children[index];
            }
            else if (Element.CurrentPage != Element.Children[index]) Element.CurrentPage = Element.Children[index];
        }
    }

    public class NavigationPageRenderer : VisualElementRenderer<NavigationPage>
    {
        /// <summary>
        /// The body is empty, so no toolbar, back button or native page stack is built.
        /// Xamarin.Forms' renderer shows the navigation bar and carries out pushes and pops
        /// natively.
        /// </summary>
        public NavigationPageRenderer(Context context) : base(context) { AutoPackage = false; }
    }
}
