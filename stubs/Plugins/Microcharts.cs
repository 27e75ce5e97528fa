// Stand-in for Microcharts and Microcharts.Forms on the served SkiaSharp: chart entries with their SkiaSharp
// colours, the donut chart, and a chart view that shows each entry's label and share as text rows.
using System.Collections.Generic;
using System.Linq;
using SkiaSharp;
using Xamarin.Forms;

namespace Microcharts
{
    public class Entry
    {
        public Entry(float value) { Value = value; }
        public float Value { get; }
        public string Label { get; set; }
        public string ValueLabel { get; set; }
        public SKColor Color { get; set; } = SKColors.Black;
    }

    public abstract class Chart
    {
        public IEnumerable<Entry> Entries { get; set; } = new Entry[0];
        public float LabelTextSize { get; set; } = 16;
    }

    public class DonutChart : Chart
    {
        public float HoleRadius { get; set; } = 0;
    }
}

namespace Microcharts.Forms
{
    public class ChartView : ContentView
    {
        public static readonly BindableProperty ChartProperty =
            BindableProperty.Create(nameof(Chart), typeof(Chart), typeof(ChartView), null, propertyChanged: (b, o, n) => ((ChartView)b).Show());

        public Chart Chart
        {
            get => (Chart)GetValue(ChartProperty);
            set => SetValue(ChartProperty, value);
        }

        /// <summary>The text screen cannot draw the chart: each entry shows as its label, value label and share of the whole.</summary>
        void Show()
        {
            var entries = Chart?.Entries?.ToList() ?? new List<Entry>();
            var total = entries.Sum(e => System.Math.Abs(e.Value));
            var rows = new StackLayout { Spacing = 0 };
            foreach (var e in entries)
            {
                var share = total > 0 ? System.Math.Abs(e.Value) / total : 0;
                var text = string.Join(" ", new[] { e.Label, e.ValueLabel, share.ToString("P0") }.Where(s => !string.IsNullOrEmpty(s)));
                rows.Children.Add(new Label
                {
                    Text = text,
                    TextColor = Xamarin.Forms.Color.FromRgba(e.Color.Red, e.Color.Green, e.Color.Blue, e.Color.Alpha),
                });
            }
            Content = rows;
        }
    }
}
