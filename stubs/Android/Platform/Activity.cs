// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity and its Platform: loads the
// Application, shows its MainPage, keeps the app's one modal stack (as the INavigation behind
// Application.NavigationProxy), shows tabs and navigation stacks as the phone does (renderers created when
// a page is shown, Appearing/Disappearing as pages come and go), routes the back button, and shows
// Page.DisplayAlert/DisplayActionSheet as dialogs.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : Activity
    {
        Xamarin.Forms.Application application;
        internal AppCompat.Platform Platform { get; private set; }
        bool started, paused;

        /// <summary>
        /// Only stored: nothing in this stub inflates these layouts, whereas Xamarin.Forms uses
        /// them to build the tab bar and the toolbar.
        /// </summary>
        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected internal override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            if (!Forms.IsInitialized) throw new InvalidOperationException("Call Forms.Init (Activity, Bundle) before LoadApplication.");
            if (application == null) throw new ArgumentNullException(nameof(application));
            if (this.application != null) this.application.PropertyChanged -= AppOnPropertyChanged;
            this.application = application;
            Xamarin.Forms.Application.Current = application;
            application.PropertyChanged += AppOnPropertyChanged;
            if (Platform == null)
            {
                Platform = new AppCompat.Platform(this);
                AndroidStandIn.Dialogs.Subscribe(this);
            }
            AndroidStandIn.Screen.Activity = this;
            if (application.MainPage != null) Platform.SetPage(application.MainPage);
        }

        void AppOnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Xamarin.Forms.Application.MainPage) && application.MainPage != null) Platform?.SetPage(application.MainPage);
        }

        protected internal override void OnStart()
        {
            base.OnStart();
            if (!started) { started = true; application?.SendStart(); }
        }

        protected internal override void OnResume()
        {
            base.OnResume();
            Platform?.OnWindowShown();
            if (paused) { paused = false; application?.SendResume(); }
        }

        protected internal override void OnPause()
        {
            base.OnPause();
            paused = true;
            application?.SendSleep();
        }

        /// <summary>The page on top handles the back button first (a navigation page pops, a modal page closes); otherwise the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (Platform != null && Platform.SendBackButtonPressed()) return;
            base.OnBackPressed();
        }

        protected internal override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            // This only calls the base method; Xamarin.Forms' activity also hands the result to
            // callbacks it registered for the request code.
            base.OnActivityResult(requestCode, resultCode, data);
        }

        public override void OnConfigurationChanged(global::Android.Content.Res.Configuration newConfig)
        {
            base.OnConfigurationChanged(newConfig);
        }
    }
}

namespace Xamarin.Forms.Platform.Android.AppCompat
{
    internal sealed class Platform : INavigation
    {
        readonly Context context;
        NavigationModel navModel = new NavigationModel();
        public Page Page { get; private set; }

        public Platform(Context context) { this.context = context; }

        /// <summary>
        /// A fixed screen size that every shown root page is laid out in; Xamarin.Forms lays pages
        /// out in the activity's actual window size.
        /// </summary>
        public static readonly Rectangle ScreenBounds = new Rectangle(0, 0, 411, 683);

        public void SetPage(Page newRoot)
        {
            if (Page == newRoot) return;
            if (Page != null)
            {
                foreach (var root in navModel.Roots.Reverse().ToList())
                {
                    root.SendDisappearing();
                    Destroy(root);
                }
                navModel = new NavigationModel();
            }
            Page = newRoot;
            navModel.Push(newRoot, null);
            Application.Current.NavigationProxy.Inner = this;
            Show(newRoot);
            if (windowShown) newRoot.SendAppearing();
        }

        bool windowShown;

        /// <summary>The activity's window is on the screen (after its first OnResume): the page on top appears.</summary>
        public void OnWindowShown()
        {
            if (windowShown) return;
            windowShown = true;
            CurrentRoot?.SendAppearing();
        }

        /// <summary>The page on top: the top modal page, else the main page.</summary>
        public Page CurrentRoot => navModel.Roots.LastOrDefault();

        public bool SendBackButtonPressed() => CurrentRoot?.SendBackButtonPressed() ?? false;

        // --- INavigation: the app's modal stack
        public IReadOnlyList<Page> ModalStack => navModel.Modals.ToList();
        public IReadOnlyList<Page> NavigationStack => new List<Page>();

        public Task PushModalAsync(Page modal) => PushModalAsync(modal, true);
        /// <summary>
        /// The animated flag is ignored and the returned task is already complete; on Android the
        /// task completes once the modal page has been presented.
        /// </summary>
        public Task PushModalAsync(Page modal, bool animated)
        {
            CurrentRoot?.SendDisappearing();
            navModel.PushModal(modal);
            Show(modal);
            if (CurrentRoot == modal && windowShown) modal.SendAppearing();
            return Task.CompletedTask;
        }

        public Task<Page> PopModalAsync() => PopModalAsync(true);
        public Task<Page> PopModalAsync(bool animated)
        {
            var modal = navModel.PopModal();
            modal.SendDisappearing();
            Destroy(modal);
            CurrentRoot?.SendAppearing();
            return Task.FromResult(modal);
        }

        const string NoGlobal = "{0} is not supported globally on Android, please use a NavigationPage.";
        public void InsertPageBefore(Page page, Page before) => throw new InvalidOperationException(string.Format(NoGlobal, "InsertPageBefore"));
        public Task<Page> PopAsync() => PopAsync(true);
        public Task<Page> PopAsync(bool animated) => throw new InvalidOperationException(string.Format(NoGlobal, "PopAsync"));
        public Task PopToRootAsync() => PopToRootAsync(true);
        public Task PopToRootAsync(bool animated) => throw new InvalidOperationException(string.Format(NoGlobal, "PopToRootAsync"));
        public Task PushAsync(Page root) => PushAsync(root, true);
        public Task PushAsync(Page root, bool animated) => throw new InvalidOperationException(string.Format(NoGlobal, "PushAsync"));
        public void RemovePage(Page page) => throw new InvalidOperationException(string.Format(NoGlobal, "RemovePage"));

        // --- showing pages

        readonly Dictionary<Page, PageHost> hosts = new Dictionary<Page, PageHost>();

        /// <summary>Whether the page is on the screen: on top, and the current page of every container above it.</summary>
        public bool IsOnScreen(Page page)
        {
            var p = (Element)page;
            while (p != null)
            {
                if (p == CurrentRoot) return true;
                var parent = p.Parent;
                if (parent is NavigationPage nav) { if (nav.CurrentPage != p) return false; }
                else if (parent is TabbedPage tabs) { if (tabs.CurrentPage != p) return false; }
                else if (parent is FlyoutPage fly) { if (fly.Detail != p && !(fly.Flyout == p && fly.IsPresented)) return false; }
                else if (!(parent is Page)) return false;
                p = parent;
            }
            return false;
        }

        /// <summary>Shows a page (and the current page of a container): its renderer is made, it is laid out on the screen.</summary>
        internal void Show(Page page)
        {
            if (page == null) return;
            if (!hosts.TryGetValue(page, out var host))
            {
                host = new PageHost(this, page);
                hosts[page] = host;
                host.Attach();
            }
            switch (page)
            {
                case NavigationPage nav: Show(nav.CurrentPage); break;
                case TabbedPage tabs: Show(tabs.CurrentPage); break;
                case FlyoutPage fly: Show(fly.Detail); if (fly.IsPresented) Show(fly.Flyout); break;
            }
            if (page.Parent is Application || page.RealParent is Application || page == CurrentRoot) LayOut(page);
        }

        static void LayOut(Page page)
        {
            // A failed layout is logged as a warning and swallowed here, so the app goes on; on
            // the phone an exception from layout reaches the app as a crash.
            try { page.Layout(ScreenBounds); }
            catch (Exception e) { global::Android.Util.Log.Warn("Platform", "layout of " + page.GetType().Name + " failed: " + e); }
        }

        /// <summary>A page that goes away for good: its renderers (and those of the pages it holds) are detached and disposed.</summary>
        internal void Destroy(Page page)
        {
            if (page == null) return;
            switch (page)
            {
                case NavigationPage nav: foreach (var p in nav.Pages.ToList()) Destroy(p); break;
                case TabbedPage tabs: foreach (var p in tabs.Children.ToList()) Destroy(p); break;
                case FlyoutPage fly: Destroy(fly.Flyout); Destroy(fly.Detail); break;
            }
            if (hosts.TryGetValue(page, out var host))
            {
                hosts.Remove(page);
                host.Detach();
            }
        }

        internal IVisualElementRenderer CreateRenderer(VisualElement element, bool pagesDefault)
        {
            var type = Registrar.Registered.GetHandlerTypeForObject(element);
            // A view with no registered renderer gets none here; Xamarin.Forms falls back to its
            // DefaultRenderer for such a view.
            if (type == null || !typeof(IVisualElementRenderer).IsAssignableFrom(type)) return pagesDefault ? new PageRenderer(context) : null;
            // Only the app's own renderers are made for views; the platform draws the rest itself.
            if (!(element is Page) && type.Assembly == typeof(Platform).Assembly) return null;
            return (IVisualElementRenderer)Activator.CreateInstance(type, context);
        }

        /// <summary>Everything the platform keeps for a page on the screen: its renderer, those of its views, and its container hooks.</summary>
        sealed class PageHost
        {
            readonly Platform platform;
            readonly Page page;
            IVisualElementRenderer renderer;
            readonly Dictionary<Element, IVisualElementRenderer> viewRenderers = new Dictionary<Element, IVisualElementRenderer>();
            Page lastCurrent;

            public PageHost(Platform platform, Page page) { this.platform = platform; this.page = page; }

            public void Attach()
            {
                var views = Descendants(page).ToList();
                Enable(page);
                foreach (var v in views) Enable(v);
                renderer = platform.CreateRenderer(page, true);
                AndroidStandIn.Screen.Remember(page, renderer);
                renderer.SetElement(page);
                renderer.View.AttachedToWindow(true);
                page.DescendantAdded += OnDescendantAdded;
                page.DescendantRemoved += OnDescendantRemoved;
                foreach (var v in views) AddViewRenderer(v);
                if (page is NavigationPage nav)
                {
                    lastCurrent = nav.CurrentPage;
                    nav.Pushed += OnPushed;
                    nav.Popped += OnPopped;
                    nav.PoppedToRoot += OnPoppedToRoot;
                    ((INavigationPageController)nav).RemovePageRequested += OnRemovePage;
                }
                else if (page is TabbedPage tabs)
                {
                    lastCurrent = tabs.CurrentPage;
                    tabs.CurrentPageChanged += OnCurrentPageChanged;
                    tabs.PagesChanged += OnPagesChanged;
                }
            }

            public void Detach()
            {
                page.DescendantAdded -= OnDescendantAdded;
                page.DescendantRemoved -= OnDescendantRemoved;
                if (page is NavigationPage nav)
                {
                    nav.Pushed -= OnPushed;
                    nav.Popped -= OnPopped;
                    nav.PoppedToRoot -= OnPoppedToRoot;
                    ((INavigationPageController)nav).RemovePageRequested -= OnRemovePage;
                }
                else if (page is TabbedPage tabs)
                {
                    tabs.CurrentPageChanged -= OnCurrentPageChanged;
                    tabs.PagesChanged -= OnPagesChanged;
                }
                foreach (var r in viewRenderers.Values.ToList()) { r.View.AttachedToWindow(false); r.Dispose(); }
                viewRenderers.Clear();
                renderer.View.AttachedToWindow(false);
                renderer.Dispose();
            }

            // Views inside this page (not inside pages it holds).
            static IEnumerable<VisualElement> Descendants(Element e)
            {
                foreach (var c in ((IElementController)e).LogicalChildren)
                {
                    if (c is Page) continue;
                    if (c is VisualElement ve) yield return ve;
                    foreach (var d in Descendants(c)) yield return d;
                }
            }

            static void Enable(VisualElement ve)
            {
                ve.IsPlatformEnabled = true;
                ve.FocusChangeRequested -= OnFocusChangeRequested;
                ve.FocusChangeRequested += OnFocusChangeRequested;
            }

            // Focus() and Unfocus() on a view: its native view takes or gives up the focus.
            static void OnFocusChangeRequested(object sender, VisualElement.FocusRequestArgs args)
            {
                var v = (VisualElement)sender;
                if (args.Focus) AndroidStandIn.Screen.Focus(v); else AndroidStandIn.Screen.Unfocus(v);
                // Every request is reported as done; on the phone the result says whether the
                // native view actually took or gave up the focus.
                args.Result = true;
            }

            bool IsMine(Element e)
            {
                for (var p = e.Parent; p != null; p = p.Parent) if (p is Page) return p == page;
                return false;
            }

            // Forms raises DescendantAdded for each element of an added subtree.
            void OnDescendantAdded(object sender, ElementEventArgs e)
            {
                if (!(e.Element is VisualElement ve) || ve is Page || !IsMine(ve)) return;
                Enable(ve);
                AddViewRenderer(ve);
            }

            void OnDescendantRemoved(object sender, ElementEventArgs e)
            {
                if (viewRenderers.TryGetValue(e.Element, out var r))
                {
                    viewRenderers.Remove(e.Element);
                    r.View.AttachedToWindow(false);
                    r.Dispose();
                }
            }

            void AddViewRenderer(VisualElement v)
            {
                if (v is WebView web) Load(web);
                if (viewRenderers.ContainsKey(v)) return;
                var r = platform.CreateRenderer(v, false);
                if (r == null) return;
                viewRenderers[v] = r;
                AndroidStandIn.Screen.Remember(v, r);
                r.SetElement(v);
                r.View.AttachedToWindow(true);
            }

            static readonly System.Runtime.CompilerServices.ConditionalWeakTable<WebView, object> loaded = new System.Runtime.CompilerServices.ConditionalWeakTable<WebView, object>();

            // A web view put on the screen loads its address once: Navigating, then Navigated, as the phone's browser reports them (the device shows the address, not the page).
            static void Load(WebView web)
            {
                // Only the first URL source a web view is shown with raises Navigating and
                // Navigated; setting a new Source later raises nothing here, while the phone's web
                // view loads each new source.
                if (!(web.Source is UrlWebViewSource source) || loaded.TryGetValue(web, out _)) return;
                loaded.Add(web, source);
                Device.BeginInvokeOnMainThread(() =>
                {
                    var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, source.Url);
                    web.SendNavigating(navigating);
                    if (!navigating.Cancel) web.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, source.Url, WebNavigationResult.Success));
                });
            }

            // A navigation page: the page pushed covers the one before; the one popped goes away.
            void OnPushed(object sender, NavigationEventArgs e)
            {
                var nav = (NavigationPage)page;
                var before = lastCurrent;
                lastCurrent = nav.CurrentPage;
                var onScreen = platform.IsOnScreen(nav);
                if (onScreen) before?.SendDisappearing();
                platform.Show(e.Page);
                if (onScreen) e.Page.SendAppearing();
            }

            void OnPopped(object sender, NavigationEventArgs e)
            {
                var nav = (NavigationPage)page;
                lastCurrent = nav.CurrentPage;
                e.Page.SendDisappearing();
                platform.Destroy(e.Page);
                ShowCurrentIfOnScreen(nav);
            }

            void OnPoppedToRoot(object sender, NavigationEventArgs e)
            {
                var nav = (NavigationPage)page;
                var top = lastCurrent;
                lastCurrent = nav.CurrentPage;
                top?.SendDisappearing();
                if (e is PoppedToRootEventArgs popped) foreach (var p in popped.PoppedPages) platform.Destroy(p);
                ShowCurrentIfOnScreen(nav);
            }

            // After a pop, the page now on top of a navigation page on the screen is shown and appears.
            void ShowCurrentIfOnScreen(NavigationPage nav)
            {
                if (!platform.IsOnScreen(nav)) return;
                platform.Show(nav.CurrentPage);
                nav.CurrentPage.SendAppearing();
            }

            void OnRemovePage(object sender, NavigationRequestedEventArgs e) => platform.Destroy(e.Page);

            // Tabs: the tab left disappears, the tab chosen appears.
            void OnCurrentPageChanged(object sender, EventArgs e)
            {
                var tabs = (TabbedPage)page;
                var before = lastCurrent;
                lastCurrent = tabs.CurrentPage;
                if (before == lastCurrent) return;
                var onScreen = platform.IsOnScreen(tabs);
                if (onScreen) before?.SendDisappearing();
                platform.Show(tabs.CurrentPage);
                if (onScreen) tabs.CurrentPage?.SendAppearing();
            }

            void OnPagesChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
            {
                if (e.OldItems != null) foreach (Page p in e.OldItems) platform.Destroy(p);
            }
        }
    }
}
