// Stand-in for SegmentedControl.FormsPlugin: a row of buttons, one per option; the selected one is marked ●,
// the others ○. Tapping another selects it and raises ValueChanged. The Android renderer's Init that MainActivity calls.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace SegmentedControl.FormsPlugin.Abstractions
{
    public class SegmentedControlOption : View
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(SegmentedControlOption), string.Empty);

        public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    }

    /// <summary>
    /// In SegmentedControl.FormsPlugin the control is a plain View drawn by each platform's native
    /// renderer. In this stub it is a ContentView that builds its own row of Forms buttons.
    /// </summary>
    [ContentProperty(nameof(Children))]
    public class SegmentedControl : ContentView
    {
        public static readonly BindableProperty SelectedSegmentProperty =
            BindableProperty.Create(nameof(SelectedSegment), typeof(int), typeof(SegmentedControl), 0, BindingMode.TwoWay,
                propertyChanged: (b, o, n) => ((SegmentedControl)b).OnSelectedSegmentChanged((int)o, (int)n));
        public static readonly BindableProperty TintColorProperty =
            BindableProperty.Create(nameof(TintColor), typeof(Color), typeof(SegmentedControl), Color.Blue);
        public static readonly BindableProperty SelectedTextColorProperty =
            BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(SegmentedControl), Color.White);

        public int SelectedSegment { get => (int)GetValue(SelectedSegmentProperty); set => SetValue(SelectedSegmentProperty, value); }
        public Color TintColor { get => (Color)GetValue(TintColorProperty); set => SetValue(TintColorProperty, value); }
        public Color SelectedTextColor { get => (Color)GetValue(SelectedTextColorProperty); set => SetValue(SelectedTextColorProperty, value); }

        public IList<SegmentedControlOption> Children { get; }

        public event EventHandler<ValueChangedEventArgs> ValueChanged;

        readonly StackLayout row = new StackLayout { Orientation = StackOrientation.Horizontal, Spacing = 0 };

        public SegmentedControl()
        {
            var options = new ObservableCollection<SegmentedControlOption>();
            options.CollectionChanged += (s, e) => ShowOptions();
            Children = options;
            Content = row;
            PropertyChanged += (s, e) =>
            {
                if (e.PropertyName == IsEnabledProperty.PropertyName) ShowOptions();
            };
        }

        void OnSelectedSegmentChanged(int oldValue, int newValue)
        {
            ShowOptions();
            ValueChanged?.Invoke(this, new ValueChangedEventArgs(oldValue, newValue));
        }

        void ShowOptions()
        {
            row.Children.Clear();
            for (int i = 0; i < Children.Count; i++)
            {
                var index = i;
                var selected = index == SelectedSegment;
                var button = new Button
                {
                    Text = (selected ? "● " : "○ ") + Children[i].Text,
                    TextColor = selected ? SelectedTextColor : TintColor,
                    IsEnabled = IsEnabled,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                };
                button.Clicked += (s, e) =>
                {
                    if (IsEnabled) SelectedSegment = index;
                };
                row.Children.Add(button);
            }
        }
    }
}

namespace SegmentedControl.FormsPlugin.Android
{
    public class SegmentedControlRenderer
    {
        /// <summary>The control is made of Forms buttons, which the platform draws: nothing to register.</summary>
        public static void Init()
        {
        }
    }
}
