/*
 * Turns ticker items into cached images that fill their layout space and are decoded at full size,
 * with no tap handling. The constructor creates the collection that MyItemsSource exposes for
 * binding. UpdateSource clears that same instance and refills it, so a bound view sees the change
 * through collection notices.
 */
using System.ComponentModel;
using System.Collections.ObjectModel;
using bridavel.Extras;
using bridavel.Recipes;

using Xamarin.Forms;
using System.Collections.Generic;

namespace bridavel
{
    public class FrontMainViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<View> _myItemsSource;

        public event PropertyChangedEventHandler PropertyChanged;

        public void UpdateSource(List<tickerItem> items, INavigation Navigation)
        {
            // Requires the collection that the constructor created. Clearing it in place keeps the
            // existing binding working.
            MyItemsSource.Clear();
            
            foreach (tickerItem _item in items)
            {
                // With DownsampleToViewSize off, the image keeps its source resolution.
                // FillAndExpand on both axes takes all available space, and AspectFit keeps the
                // whole image visible inside it.
                FFImageLoading.Forms.CachedImage _bmp = new FFImageLoading.Forms.CachedImage()
                {
                    Source = _item.imageUrl,
                    DownsampleToViewSize = false,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                MyItemsSource.Add(_bmp);
            }
        }

        public FrontMainViewModel(List<tickerItem> items, INavigation Navigation)
        {
            MyItemsSource = new ObservableCollection<View>();
            
            foreach (tickerItem _item in items)
            {
                FFImageLoading.Forms.CachedImage _bmp = new FFImageLoading.Forms.CachedImage()
                {
                    Source = _item.imageUrl,
                    DownsampleToViewSize = false,
                    Aspect = Aspect.AspectFit,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand
                };

                MyItemsSource.Add(_bmp);
            }

            // A command whose action does nothing.
            MyCommand = new Command(() =>
            {
            });
        }

        /// <summary>
        /// Replacing the collection raises PropertyChanged so bindings pick up the new instance.
        /// </summary>
        public ObservableCollection<View> MyItemsSource
        {
            get { return _myItemsSource; }
            set
            {
                _myItemsSource = value;
                OnPropertyChanged("MyItemsSource");
            }
        }

        public Command MyCommand
        {
            protected set;
            get;
        }

        /// <summary>
        /// Raises the event only when a handler is attached.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
