/*
 * Shows TagItems as chips made from TagItemTemplate, wrapping onto new lines, and raises TagTapped
 * with the chip's item when one is tapped.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace bridavel
{
    public class MyTagEntryView : ContentView
    {
        /// <summary>
        /// Setting a new list moves the CollectionChanged subscription to it and rebuilds the
        /// chips.
        /// </summary>
        public static readonly BindableProperty TagItemsProperty = BindableProperty.Create("TagItems", typeof(IList), typeof(MyTagEntryView), null,
            propertyChanged: OnTagItemsChanged);
        public static readonly BindableProperty TagItemTemplateProperty = BindableProperty.Create("TagItemTemplate", typeof(DataTemplate), typeof(MyTagEntryView), null,
            propertyChanged: (bindable, oldValue, newValue) => ((MyTagEntryView)bindable).MakeChips());

        public event EventHandler<ItemTappedEventArgs> TagTapped;

        readonly FlexLayout chips;

        public MyTagEntryView()
        {
            chips = new FlexLayout { Wrap = FlexWrap.Wrap, Direction = FlexDirection.Row };
            Content = chips;
        }

        public IList TagItems
        {
            get { return (IList)GetValue(TagItemsProperty); }
            set { SetValue(TagItemsProperty, value); }
        }

        public DataTemplate TagItemTemplate
        {
            get { return (DataTemplate)GetValue(TagItemTemplateProperty); }
            set { SetValue(TagItemTemplateProperty, value); }
        }

        /// <summary>
        /// Unhooking the old list stops its later edits from rebuilding this view. A list that does
        /// not raise CollectionChanged only refreshes when the property is set again.
        /// </summary>
        static void OnTagItemsChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var tagView = (MyTagEntryView)bindable;
            if (oldValue is INotifyCollectionChanged oldItems)
                oldItems.CollectionChanged -= tagView.OnCollectionChanged;
            if (newValue is INotifyCollectionChanged newItems)
                newItems.CollectionChanged += tagView.OnCollectionChanged;
            tagView.MakeChips();
        }

        void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            MakeChips();
        }

        /// <summary>
        /// Rebuilds every chip from scratch on each change, so no chip state survives. With no
        /// items or no template, the view is left empty.
        /// </summary>
        void MakeChips()
        {
            chips.Children.Clear();
            if (TagItems == null || TagItemTemplate == null) return;

            foreach (var item in TagItems)
            {
                // The template must produce a View, because the result is cast directly.
                var chip = (View)TagItemTemplate.CreateContent();
                chip.BindingContext = item;
                chip.Margin = new Thickness(2);
                var tap = new TapGestureRecognizer();
                // Each handler captures its own loop item. The tapped item is passed as the
                // event's item, and the group argument is null.
                tap.Tapped += (sender, e) => TagTapped?.Invoke(this, new ItemTappedEventArgs(null, item));
                chip.GestureRecognizers.Add(tap);
                chips.Children.Add(chip);
            }
        }
    }
}
