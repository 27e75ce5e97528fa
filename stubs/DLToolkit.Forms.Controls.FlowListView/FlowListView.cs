// Stand-in for DLToolkit.Forms.Controls.FlowListView: a Forms ListView whose rows each hold FlowColumnCount
// items of FlowItemsSource, shown side by side as their realized FlowColumnTemplate. Tapping an item sets
// FlowLastTappedItem, raises FlowItemTapped and runs FlowItemTappedCommand. With IsGroupingEnabled, the
// FlowItemsSource holds groups (each a list of items); group headers bind to the app's group itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    /// <summary>
    /// Every change to the source, the column count, the column template or the grouping flag makes
    /// Rebuild drop its old collection subscriptions. A change event from the source, or from a
    /// group that raises one, does the same. Rebuild then replaces ItemsSource with fresh FlowRow
    /// lists, or FlowGroup lists when grouping is on. RowCell turns each bound row into a grid of
    /// equal star columns, filled with views from CreateColumnView. A tap on one of those views, or
    /// on a row holding one item, goes through OnItemTapped. OnItemTapped sets FlowLastTappedItem,
    /// then raises the event, then runs the command.
    /// </summary>
    public enum FlowColumnExpand { None, First, Last, Proportional, ProportionalFirst, ProportionalLast }

    /// <summary>Picks each item's column template.</summary>
    public abstract class FlowTemplateSelector : DataTemplate
    {
        protected FlowTemplateSelector()
        {
        }

        protected abstract DataTemplate OnSelectTemplate(object item, int columnIndex, BindableObject container);

        public DataTemplate SelectTemplate(object item, int columnIndex, BindableObject container)
        {
            var template = OnSelectTemplate(item, columnIndex, container);
            if (template is FlowTemplateSelector) throw new NotSupportedException("A FlowTemplateSelector cannot return another FlowTemplateSelector.");
            return template;
        }
    }

    /// <summary>One row of the list: the items of its columns.</summary>
    public class FlowRow : List<object>
    {
        public FlowRow(IEnumerable<object> items, object group) : base(items) { Group = group; }
        public object Group { get; }
    }

    /// <summary>One group of the list: its rows, and the group it was made from.</summary>
    public class FlowGroup : List<FlowRow>
    {
        public FlowGroup(object key) { Key = key; }
        public object Key { get; }
    }

    public class FlowListView : ListView
    {
        public static void Init()
        {
        }

        public static readonly BindableProperty FlowItemsSourceProperty =
            BindableProperty.Create(nameof(FlowItemsSource), typeof(IList), typeof(FlowListView), null,
                propertyChanged: (b, o, n) => ((FlowListView)b).OnFlowItemsSourceChanged((IList)o, (IList)n));
        public static readonly BindableProperty FlowColumnCountProperty =
            BindableProperty.Create(nameof(FlowColumnCount), typeof(int), typeof(FlowListView), 1,
                validateValue: (b, v) => (int)v > 0, propertyChanged: (b, o, n) => ((FlowListView)b).Rebuild());
        public static readonly BindableProperty FlowColumnTemplateProperty =
            BindableProperty.Create(nameof(FlowColumnTemplate), typeof(DataTemplate), typeof(FlowListView), null,
                propertyChanged: (b, o, n) => ((FlowListView)b).Rebuild());
        public static readonly BindableProperty FlowLoadingTemplateProperty =
            BindableProperty.Create(nameof(FlowLoadingTemplate), typeof(DataTemplate), typeof(FlowListView), null);
        public static readonly BindableProperty FlowItemTappedCommandProperty =
            BindableProperty.Create(nameof(FlowItemTappedCommand), typeof(ICommand), typeof(FlowListView), null);
        public static readonly BindableProperty FlowLastTappedItemProperty =
            BindableProperty.Create(nameof(FlowLastTappedItem), typeof(object), typeof(FlowListView), null, BindingMode.OneWayToSource);
        /// <summary>
        /// FlowTappedBackgroundColor and FlowTappedBackgroundDelay are stored but never read in
        /// this stub, so a tap shows no highlight. The library tints the tapped item for that
        /// delay.
        /// </summary>
        public static readonly BindableProperty FlowTappedBackgroundColorProperty =
            BindableProperty.Create(nameof(FlowTappedBackgroundColor), typeof(Color), typeof(FlowListView), Color.Transparent);
        public static readonly BindableProperty FlowTappedBackgroundDelayProperty =
            BindableProperty.Create(nameof(FlowTappedBackgroundDelay), typeof(int), typeof(FlowListView), 0);
        public static readonly BindableProperty FlowUseAbsoluteLayoutInternallyProperty =
            BindableProperty.Create(nameof(FlowUseAbsoluteLayoutInternally), typeof(bool), typeof(FlowListView), false);
        /// <summary>
        /// This stub stores FlowColumnExpand but never reads it. A short last row, such as 2 items
        /// with FlowColumnCount 3, keeps its third star column empty here. In the library, this
        /// setting lets those items widen to fill the gap.
        /// </summary>
        public static readonly BindableProperty FlowColumnExpandProperty =
            BindableProperty.Create(nameof(FlowColumnExpand), typeof(FlowColumnExpand), typeof(FlowListView), FlowColumnExpand.None);
        public static readonly BindableProperty FlowGroupDisplayBindingProperty =
            BindableProperty.Create(nameof(FlowGroupDisplayBinding), typeof(BindingBase), typeof(FlowListView), null);

        public IList FlowItemsSource { get => (IList)GetValue(FlowItemsSourceProperty); set => SetValue(FlowItemsSourceProperty, value); }
        public int FlowColumnCount { get => (int)GetValue(FlowColumnCountProperty); set => SetValue(FlowColumnCountProperty, value); }
        public DataTemplate FlowColumnTemplate { get => (DataTemplate)GetValue(FlowColumnTemplateProperty); set => SetValue(FlowColumnTemplateProperty, value); }
        public DataTemplate FlowLoadingTemplate { get => (DataTemplate)GetValue(FlowLoadingTemplateProperty); set => SetValue(FlowLoadingTemplateProperty, value); }
        public ICommand FlowItemTappedCommand { get => (ICommand)GetValue(FlowItemTappedCommandProperty); set => SetValue(FlowItemTappedCommandProperty, value); }
        public object FlowLastTappedItem { get => GetValue(FlowLastTappedItemProperty); set => SetValue(FlowLastTappedItemProperty, value); }
        public Color FlowTappedBackgroundColor { get => (Color)GetValue(FlowTappedBackgroundColorProperty); set => SetValue(FlowTappedBackgroundColorProperty, value); }
        public int FlowTappedBackgroundDelay { get => (int)GetValue(FlowTappedBackgroundDelayProperty); set => SetValue(FlowTappedBackgroundDelayProperty, value); }
        public bool FlowUseAbsoluteLayoutInternally { get => (bool)GetValue(FlowUseAbsoluteLayoutInternallyProperty); set => SetValue(FlowUseAbsoluteLayoutInternallyProperty, value); }
        public FlowColumnExpand FlowColumnExpand { get => (FlowColumnExpand)GetValue(FlowColumnExpandProperty); set => SetValue(FlowColumnExpandProperty, value); }
        public BindingBase FlowGroupDisplayBinding { get => (BindingBase)GetValue(FlowGroupDisplayBindingProperty); set => SetValue(FlowGroupDisplayBindingProperty, value); }

        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        readonly List<INotifyCollectionChanged> observed = new List<INotifyCollectionChanged>();

        public FlowListView() : base(ListViewCachingStrategy.RetainElement)
        {
            ItemTemplate = new DataTemplate(() => new RowCell(this));
            // A whole row tapped (rather than one of its items): with one item in the row, that item was tapped.
            ItemTapped += (s, e) =>
            {
                if (e.Item is FlowRow row && row.Count == 1) OnItemTapped(row[0], row.Group);
                SelectedItem = null;
            };
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == IsGroupingEnabledProperty.PropertyName) Rebuild();
            else if (propertyName == GroupHeaderTemplateProperty.PropertyName && GroupHeaderTemplate != null && !(GroupHeaderTemplate is GroupHeader))
                GroupHeaderTemplate = new GroupHeader(GroupHeaderTemplate);
        }

        /// <summary>
        /// The list's group items are the flow groups: a header made from the app's GroupHeaderTemplate is bound
        /// to the app's own group instead.
        /// </summary>
        class GroupHeader : DataTemplate
        {
            public GroupHeader(DataTemplate appTemplate) : base(() =>
            {
                var cell = appTemplate.CreateContent() as Cell ?? new TextCell();
                cell.BindingContextChanged += (s, e) =>
                {
                    if (cell.BindingContext is FlowGroup g) cell.BindingContext = g.Key;
                };
                return cell;
            })
            {
            }
        }

        void OnFlowItemsSourceChanged(IList oldSource, IList newSource) => Rebuild();

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) => Rebuild();

        /// <summary>Lays the items out in rows of FlowColumnCount (within each group when grouping) and shows them.</summary>
        void Rebuild()
        {
            foreach (var o in observed) o.CollectionChanged -= OnCollectionChanged;
            observed.Clear();
            var source = FlowItemsSource;
            if (source == null)
            {
                ItemsSource = null;
                return;
            }
            Observe(source);
            var columns = FlowColumnCount;
            if (IsGroupingEnabled)
            {
                var groups = new List<FlowGroup>();
                foreach (var g in source)
                {
                    var group = new FlowGroup(g);
                    if (g is IEnumerable items)
                    {
                        Observe(items);
                        group.AddRange(Rows(items.Cast<object>(), columns, g));
                    }
                    groups.Add(group);
                }
                ItemsSource = groups;
            }
            else
            {
                ItemsSource = Rows(source.Cast<object>(), columns, null).ToList();
            }
        }

        void Observe(object collection)
        {
            if (collection is INotifyCollectionChanged c)
            {
                c.CollectionChanged += OnCollectionChanged;
                observed.Add(c);
            }
        }

        static IEnumerable<FlowRow> Rows(IEnumerable<object> items, int columns, object group)
        {
            var list = items.ToList();
            for (int i = 0; i < list.Count; i += columns)
                yield return new FlowRow(list.Skip(i).Take(columns), group);
        }

        internal View CreateColumnView(object item, int columnIndex)
        {
            var template = FlowColumnTemplate;
            if (template is FlowTemplateSelector selector) template = selector.SelectTemplate(item, columnIndex, this);
            else if (template is DataTemplateSelector dts) template = dts.SelectTemplate(item, this);
            object content = template?.CreateContent();
            var view = content as View ?? (content as ViewCell)?.View ?? new Label { Text = item?.ToString() };
            view.BindingContext = item;
            return view;
        }

        internal void OnItemTapped(object item, object group)
        {
            FlowLastTappedItem = item;
            FlowItemTapped?.Invoke(this, new ItemTappedEventArgs(group, item));
            var command = FlowItemTappedCommand;
            if (command != null && command.CanExecute(item)) command.Execute(item);
        }

        /// <summary>Scrolls to the row holding the item.</summary>
        public void FlowScrollTo(object item, ScrollToPosition position, bool animated)
        {
            var rows = ItemsSource as IEnumerable;
            if (rows == null) return;
            if (IsGroupingEnabled)
            {
                foreach (FlowGroup g in rows)
                    foreach (var row in g)
                        if (row.Contains(item)) { ScrollTo(row, g, position, animated); return; }
            }
            else
            {
                foreach (FlowRow row in rows)
                    if (row.Contains(item)) { ScrollTo(row, position, animated); return; }
            }
        }

        /// <summary>A row: its items' views side by side in a grid of FlowColumnCount columns; each view taps as its item.</summary>
        class RowCell : ViewCell
        {
            readonly FlowListView list;

            public RowCell(FlowListView list)
            {
                this.list = list;
            }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                var row = BindingContext as FlowRow;
                if (row == null) { View = null; return; }
                var grid = new Grid { ColumnSpacing = 0, RowSpacing = 0 };
                for (int c = 0; c < list.FlowColumnCount; c++)
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
                for (int c = 0; c < row.Count; c++)
                {
                    var item = row[c];
                    var view = list.CreateColumnView(item, c);
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (s, e) => list.OnItemTapped(item, row.Group);
                    view.GestureRecognizers.Add(tap);
                    Grid.SetColumn(view, c);
                    grid.Children.Add(view);
                }
                View = grid;
            }
        }
    }
}
