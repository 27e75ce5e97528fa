/*
 * A row of dots, one for each item of ItemsSource, the one at SelectedIndex filled.
 */
using System.Collections;
using System.Linq;
using Xamarin.Forms;

namespace bridavel
{
    /// <summary>
    /// The dot text is rebuilt only when ItemsSource or SelectedIndex changes.
    /// </summary>
    public class PageIndicator : ContentView
    {
        public static readonly BindableProperty ItemsSourceProperty = BindableProperty.Create("ItemsSource", typeof(IEnumerable), typeof(PageIndicator), null,
            propertyChanged: (bindable, oldValue, newValue) => ((PageIndicator)bindable).UpdateDots());
        public static readonly BindableProperty SelectedIndexProperty = BindableProperty.Create("SelectedIndex", typeof(int), typeof(PageIndicator), 0,
            propertyChanged: (bindable, oldValue, newValue) => ((PageIndicator)bindable).UpdateDots());

        readonly Label dots;

        public PageIndicator()
        {
            dots = new Label { HorizontalTextAlignment = TextAlignment.Center };
            Content = dots;
        }

        public IEnumerable ItemsSource
        {
            get { return (IEnumerable)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public int SelectedIndex
        {
            get { return (int)GetValue(SelectedIndexProperty); }
            set { SetValue(SelectedIndexProperty, value); }
        }

        void UpdateDots()
        {
            // Counts the items by enumerating them once. A null source gives 0, which leaves the
            // label empty.
            int count = ItemsSource?.Cast<object>().Count() ?? 0;
            // Example: with 3 items and SelectedIndex 1 the text is "○ ● ○". An index outside
            // 0..count-1 leaves every dot hollow.
            dots.Text = string.Join(" ", Enumerable.Range(0, count).Select(i => i == SelectedIndex ? "\u25CF" : "\u25CB"));
        }
    }
}
