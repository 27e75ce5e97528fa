// Stand-in for CarouselView.FormsPlugin: a view that shows the current item of its ItemsSource (the item
// itself when it is a view, else its realized ItemTemplate) with arrows to move between items.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace CarouselView.FormsPlugin.Abstractions
{
    /// <summary>
    /// Unlike the plugin's native pager, which swipes between pages, this stub keeps the current
    /// item in a plain ContentView below which a row of arrow buttons steps Position, and shows its
    /// indicators as a text row of dots; Position is clamped to the items, and each change raises
    /// Scrolled, then PositionSelected and PositionSelectedCommand.
    /// </summary>
    public enum IndicatorsShape { Circle, Square }
    public enum CarouselViewOrientation { Horizontal, Vertical }

    public class PositionSelectedEventArgs : EventArgs
    {
        public int NewValue { get; set; }
    }

    public class ScrolledEventArgs : EventArgs
    {
        /// <summary>How far the move has gone, in percent (a move between items on the device is whole: 100).</summary>
        public double NewValue { get; set; }
    }

    public class CarouselViewControl : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty =
            BindableProperty.Create(nameof(ItemsSource), typeof(IEnumerable), typeof(CarouselViewControl), null,
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).OnItemsSourceChanged((IEnumerable)o, (IEnumerable)n));
        public static readonly BindableProperty ItemTemplateProperty =
            BindableProperty.Create(nameof(ItemTemplate), typeof(DataTemplate), typeof(CarouselViewControl), null,
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).ShowCurrent());
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(int), typeof(CarouselViewControl), 0, BindingMode.TwoWay,
                coerceValue: (b, v) => ((CarouselViewControl)b).Clamp((int)v),
                propertyChanged: (b, o, n) => ((CarouselViewControl)b).OnPositionChanged((int)n));
        public static readonly BindableProperty PositionSelectedCommandProperty =
            BindableProperty.Create(nameof(PositionSelectedCommand), typeof(ICommand), typeof(CarouselViewControl), null);
        public static readonly BindableProperty ShowArrowsProperty =
            BindableProperty.Create(nameof(ShowArrows), typeof(bool), typeof(CarouselViewControl), false, propertyChanged: (b, o, n) => ((CarouselViewControl)b).UpdateControls());
        public static readonly BindableProperty ShowIndicatorsProperty =
            BindableProperty.Create(nameof(ShowIndicators), typeof(bool), typeof(CarouselViewControl), false, propertyChanged: (b, o, n) => ((CarouselViewControl)b).UpdateControls());
        public static readonly BindableProperty IsSwipeEnabledProperty =
            BindableProperty.Create(nameof(IsSwipeEnabled), typeof(bool), typeof(CarouselViewControl), true, propertyChanged: (b, o, n) => ((CarouselViewControl)b).UpdateControls());
        public static readonly BindableProperty OrientationProperty =
            BindableProperty.Create(nameof(Orientation), typeof(CarouselViewOrientation), typeof(CarouselViewControl), CarouselViewOrientation.Horizontal, propertyChanged: (b, o, n) => ((CarouselViewControl)b).UpdateControls());
        public static readonly BindableProperty IndicatorsTintColorProperty =
            BindableProperty.Create(nameof(IndicatorsTintColor), typeof(Color), typeof(CarouselViewControl), Color.Silver);
        public static readonly BindableProperty CurrentPageIndicatorTintColorProperty =
            BindableProperty.Create(nameof(CurrentPageIndicatorTintColor), typeof(Color), typeof(CarouselViewControl), Color.Gray);
        public static readonly BindableProperty IndicatorsShapeProperty =
            BindableProperty.Create(nameof(IndicatorsShape), typeof(IndicatorsShape), typeof(CarouselViewControl), IndicatorsShape.Circle);
        public static readonly BindableProperty InterPageSpacingProperty =
            BindableProperty.Create(nameof(InterPageSpacing), typeof(int), typeof(CarouselViewControl), 0);

        public IEnumerable ItemsSource { get => (IEnumerable)GetValue(ItemsSourceProperty); set => SetValue(ItemsSourceProperty, value); }
        public DataTemplate ItemTemplate { get => (DataTemplate)GetValue(ItemTemplateProperty); set => SetValue(ItemTemplateProperty, value); }
        public int Position { get => (int)GetValue(PositionProperty); set => SetValue(PositionProperty, value); }
        public ICommand PositionSelectedCommand { get => (ICommand)GetValue(PositionSelectedCommandProperty); set => SetValue(PositionSelectedCommandProperty, value); }
        public bool ShowArrows { get => (bool)GetValue(ShowArrowsProperty); set => SetValue(ShowArrowsProperty, value); }
        public bool ShowIndicators { get => (bool)GetValue(ShowIndicatorsProperty); set => SetValue(ShowIndicatorsProperty, value); }
        public bool IsSwipeEnabled { get => (bool)GetValue(IsSwipeEnabledProperty); set => SetValue(IsSwipeEnabledProperty, value); }
        public CarouselViewOrientation Orientation { get => (CarouselViewOrientation)GetValue(OrientationProperty); set => SetValue(OrientationProperty, value); }
        public Color IndicatorsTintColor { get => (Color)GetValue(IndicatorsTintColorProperty); set => SetValue(IndicatorsTintColorProperty, value); }
        public Color CurrentPageIndicatorTintColor { get => (Color)GetValue(CurrentPageIndicatorTintColorProperty); set => SetValue(CurrentPageIndicatorTintColorProperty, value); }
        public IndicatorsShape IndicatorsShape { get => (IndicatorsShape)GetValue(IndicatorsShapeProperty); set => SetValue(IndicatorsShapeProperty, value); }
        public int InterPageSpacing { get => (int)GetValue(InterPageSpacingProperty); set => SetValue(InterPageSpacingProperty, value); }

        public event EventHandler<PositionSelectedEventArgs> PositionSelected;
        public event EventHandler<ScrolledEventArgs> Scrolled;

        readonly ContentView itemHost = new ContentView();
        readonly Button previous = new Button { Text = "<" };
        readonly Button next = new Button { Text = ">" };
        readonly Label indicators = new Label { HorizontalTextAlignment = TextAlignment.Center };
        readonly StackLayout controls;

        public CarouselViewControl()
        {
            previous.Clicked += (s, e) => { if (Position > 0) Position--; };
            next.Clicked += (s, e) => { if (Position < Count - 1) Position++; };
            controls = new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.Center, Children = { previous, indicators, next } };
            Content = new StackLayout { Spacing = 0, Children = { itemHost, controls } };
            ShowCurrent();
        }

        int Count => ItemsSource?.Cast<object>().Count() ?? 0;

        int Clamp(int position) => Math.Max(0, Math.Min(position, Count - 1));

        void OnItemsSourceChanged(IEnumerable oldSource, IEnumerable newSource)
        {
            if (oldSource is INotifyCollectionChanged o) o.CollectionChanged -= OnCollectionChanged;
            if (newSource is INotifyCollectionChanged n) n.CollectionChanged += OnCollectionChanged;
            Refresh();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Refresh();

        void Refresh()
        {
            var clamped = Clamp(Position);
            if (clamped != Position) Position = clamped;
            else ShowCurrent();
        }

        bool shown;

        /// <summary>As the control does once it is on screen: its first position is selected (after the work that placed it).</summary>
        protected override void OnParentSet()
        {
            base.OnParentSet();
            if (Parent == null || shown) return;
            shown = true;
            Device.BeginInvokeOnMainThread(() => Select(Clamp(Position)));
        }

        void OnPositionChanged(int position)
        {
            ShowCurrent();
            Scrolled?.Invoke(this, new ScrolledEventArgs { NewValue = 100 });
            Select(position);
        }

        void Select(int position)
        {
            PositionSelected?.Invoke(this, new PositionSelectedEventArgs { NewValue = position });
            var command = PositionSelectedCommand;
            if (command != null && command.CanExecute(position)) command.Execute(position);
        }

        /// <summary>Shows the item at Position, and the arrows and indicators for moving to the others.</summary>
        void ShowCurrent()
        {
            if (controls == null) return;
            itemHost.Content = Count == 0 ? null : Realize(ItemsSource.Cast<object>().ElementAt(Clamp(Position)));
            UpdateControls();
        }

        /// <summary>Shows the arrows and indicators for moving from the item at Position to the others.</summary>
        void UpdateControls()
        {
            if (controls == null) return;
            var count = Count;
            var position = Clamp(Position);
            var vertical = Orientation == CarouselViewOrientation.Vertical;
            previous.Text = vertical ? "^" : "<";
            next.Text = vertical ? "v" : ">";
            // Swiping between items has no gesture on the text device: the arrows stand for it.
            var arrows = (ShowArrows || IsSwipeEnabled) && count > 1;
            previous.IsVisible = next.IsVisible = arrows;
            previous.IsEnabled = position > 0;
            next.IsEnabled = position < count - 1;
            indicators.IsVisible = ShowIndicators && count > 1;
            // The dots are plain text characters, so IndicatorsShape, IndicatorsTintColor,
            // CurrentPageIndicatorTintColor and InterPageSpacing are stored but never read in this
            // stub, while the plugin uses them to draw its indicators and space its pages.
            indicators.Text = string.Join(" ", Enumerable.Range(0, count).Select(i => i == position ? "●" : "○"));
            controls.IsVisible = arrows || indicators.IsVisible;
        }

        View Realize(object item)
        {
            var template = ItemTemplate;
            if (template == null)
                return item as View ?? new Label { Text = item?.ToString() };
            if (template is DataTemplateSelector selector)
                template = selector.SelectTemplate(item, this);
            var content = template.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View;
            if (view == null) return new Label { Text = item?.ToString() };
            view.BindingContext = item;
            return view;
        }
    }
}

namespace CarouselView.FormsPlugin.Android
{
    /// <summary>The Android renderer's namespace, which MainActivity imports; the view above needs no renderer.</summary>
    public class CarouselViewRenderer
    {
    }
}
