/*
 * Turns a list of ticker items into a collection of cached images, one per item, that a bound view
 * can show. Each image's tap handler picks one target in a fixed order: a modal browser page when
 * the item has a url, otherwise a recipe grid searched by its search term, otherwise a recipe grid
 * filtered by its tags. One flag shared by all handlers drops taps while a navigation is being
 * awaited. The constructor creates the collection and logs an event before each navigation;
 * UpdateSource refills that same collection later, so it needs the constructor to have run first.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;
using bridavel.Extras;
using bridavel.Recipes;

using Xamarin.Forms;
using System.Collections.Generic;

namespace bridavel
{
    public class MainViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// Shared by every image's tap handler. It is true from the start of a tap until the
        /// awaited push finishes, so a second tap on any image in that window returns at once.
        /// </summary>
        bool bLaunchingRecipe;
        private ObservableCollection<View> _myItemsSource;

        public event PropertyChangedEventHandler PropertyChanged;

        public void UpdateSource(List<tickerItem> items, INavigation Navigation)
        {
            // Clears the existing instance in place, so the bound view gets collection-change
            // notices and MyItemsSource raises no PropertyChanged here.
            MyItemsSource.Clear();
            bLaunchingRecipe = false;
            foreach (tickerItem _item in items)
            {
                // AspectFit keeps the whole image visible, and the image is downsampled so it is
                // not decoded at full source size.
                FFImageLoading.Forms.CachedImage _bmp = new FFImageLoading.Forms.CachedImage()
                {
                    Source = _item.imageUrl,
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFit,
                    DownsampleHeight = 180
                };

                TapGestureRecognizer tapped = new TapGestureRecognizer();
                // Each pass of the loop has its own _item, so every image's handler navigates for
                // its own ticker item.
                tapped.Tapped += async (s, e) =>
                {
                    if (bLaunchingRecipe == true)
                        return;

                    bLaunchingRecipe = true;
                    // The first non-empty field wins. For example, url "", searchterm "soup" and
                    // tags "vegan" opens a search for "soup". If all three are empty, nothing is
                    // pushed and the flag is only reset.
                    if (_item.url.Length > 0)
                    {
                        await Navigation.PushModalAsync(new BrowserPage(_item.title, _item.url), true);
                    }
                    else if (_item.searchterm.Length > 0)
                    {
                        // Searches with an empty tag array and the search term.
                        RecipeGrid _listlayout = await bridavel.Recipes.RecipeGrid.Create(new List<string>().ToArray(), _item.searchterm);
                        await Navigation.PushAsync(_listlayout, true);

                    }
                    else if (_item.tags.Length > 0)
                    {
                        // Passes the whole tags string as the only element of the tag array, with
                        // no search term.
                        RecipeGrid _listlayout = await bridavel.Recipes.RecipeGrid.Create(new List<string>() { _item.tags }.ToArray());
                        await Navigation.PushAsync(_listlayout, true);
                    }
                    // Runs only after the awaited push completes, which opens taps again.
                    bLaunchingRecipe = false;
                };
                _bmp.GestureRecognizers.Add(tapped);

                MyItemsSource.Add(_bmp);
            }
        }

        /// <summary>
        /// Builds the images the same way as UpdateSource, but also creates the collection and logs
        /// a distinct event name before each kind of navigation.
        /// </summary>
        public MainViewModel(List<tickerItem> items, INavigation Navigation)
        {
            MyItemsSource = new ObservableCollection<View>();
            bLaunchingRecipe = false;
            foreach (tickerItem _item in items)
            {
                FFImageLoading.Forms.CachedImage _bmp = new FFImageLoading.Forms.CachedImage()
                {
                    Source = _item.imageUrl,
                    DownsampleToViewSize = true,
                    Aspect = Aspect.AspectFit,
                    DownsampleHeight = 180
                };


                TapGestureRecognizer tapped = new TapGestureRecognizer();
                tapped.Tapped += async (s, e) =>
                {
                    if (bLaunchingRecipe == true)
                        return;

                    bLaunchingRecipe = true;
                    if (_item.url.Length > 0)
                    {
                        App.ParseMethods.LogEvent("LatestNewsOpenSite");
                        await Navigation.PushModalAsync(new BrowserPage(_item.title, _item.url), true);
                    }
                    else if (_item.searchterm.Length > 0)
                    {
                        App.ParseMethods.LogEvent("LatestsNewSearch");
                        RecipeGrid _listlayout = await bridavel.Recipes.RecipeGrid.Create(new List<string>().ToArray(), _item.searchterm);
                        await Navigation.PushAsync(_listlayout, true);
                       
                    }
                    else if (_item.tags.Length > 0)
                    {
                        App.ParseMethods.LogEvent("LatestNewsFilter");
                        RecipeGrid _listlayout = await bridavel.Recipes.RecipeGrid.Create(new List<string>() { _item.tags }.ToArray());
                        await Navigation.PushAsync(_listlayout, true);
                    }
                    bLaunchingRecipe = false;
                };

                _bmp.GestureRecognizers.Add(tapped);
                MyItemsSource.Add(_bmp);
            }

            // MyCommand gets a command whose action does nothing.
            MyCommand = new Command(() =>
            {
            });
        }

        /// <summary>
        /// Setting a new collection raises PropertyChanged, so the binding swaps to it. Refills
        /// through UpdateSource keep the same instance.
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

        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
