/*
 * Shows a modal page for editing the amounts of several shopping items that share one ingredient
 * name, then saves the new amounts. The constructor builds the whole view through buildTable,
 * which calls obtetixntGrid to make one numeric entry per item and record them in entryHolders.
 * Tapping Save runs saveObtetixnts, which reads entryHolders by index against groceryItems and
 * recipeNames, so the three lists must stay in the same order and be at least as long as the item
 * list. Create is an async factory that builds the page and then awaits Initialize, which only
 * yields briefly.
 */
using CarouselView.FormsPlugin.Abstractions;
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XFGloss;
using Plugin.Settings;
using Plugin.Settings.Abstractions;
using System.Linq;
using System.Collections.Generic;

namespace bridavel
{
    public class EditMultipleGroceryItemsCS : ContentPage
    {
        /// <summary>
        /// Items edited in place by saveObtetixnts; position i matches entry i and recipe name i.
        /// </summary>
        public List<TodoItem> groceryItems;
        StackLayout mainView;
        /// <summary>
        /// Numeric entries in item order, filled by obtetixntGrid and read back by saveObtetixnts.
        /// </summary>
        private List<DoneEntry> entryHolders;

        /// <summary>
        /// Labels shown above each entry and used in the error message, indexed by item position.
        /// </summary>
        public List<string> recipeNames;

        public string robotoRegularFont;
        public string robotoLightFont;

        /// <summary>
        /// The view is built before Content is set, because buildTable assigns mainView.
        /// </summary>
        public EditMultipleGroceryItemsCS(List<TodoItem> items, List<string> names, string regularFont, string lightFont)
        {
            groceryItems = items;
            recipeNames = names;
            robotoRegularFont = regularFont;
            robotoLightFont = lightFont;
            buildTable();
            Title = "Edit Shopping Obtetixnts";
            Content = mainView;
        }

        /// <summary>
        /// Awaiting Initialize adds no setup; callers get the same page the constructor built.
        /// </summary>
        static public async Task<EditMultipleGroceryItemsCS> Create(List<TodoItem> items, List<string> names, string regularFont, string lightFont)
        {
            EditMultipleGroceryItemsCS myClass = new EditMultipleGroceryItemsCS(items, names, regularFont, lightFont);
            await myClass.Initialize();
            return myClass;
        }

        /// <summary>
        /// Builds the page from top to bottom: a bar with a close button and title, a scrolling
        /// list of entries, and a Save button pushed to the bottom by EndAndExpand.
        /// </summary>
        void buildTable()
        {
            StackLayout topBar = new StackLayout { Orientation = StackOrientation.Horizontal };
            topBar.BackgroundColor = Color.FromHex("#39757F");
            topBar.HeightRequest = 64;

            Image backButton = new Image { WidthRequest = 45, HeightRequest = 45, Source = "close_circle_button.png" };

            StackLayout backSpot = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { backButton },
                Padding = new Thickness(2, 10, 10, 10) };

            AbsoluteLayout.SetLayoutFlags(backSpot, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(backSpot, new Rectangle(.01, .03, -1, -1));

            var tapGestureRecognizer = new TapGestureRecognizer();

            // Closing here discards every edit, because items change only in saveObtetixnts.
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                Navigation.PopModalAsync();
            };
            backSpot.GestureRecognizers.Add(tapGestureRecognizer);

            Label settingsLabel = new Label
            {
                Text = "Edit Obtetixnts",
                TextColor = Color.White,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
            };

            settingsLabel.FontFamily = App.robotoLightFont;

            topBar.Children.Add(backSpot);
            topBar.Children.Add(settingsLabel);
            ScrollView groceryScroller = new ScrollView();
            StackLayout grocerySpot = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0, 2, 0, 10)
            };

            StackLayout groceryTable = obtetixntGrid();

            grocerySpot.Children.Add(groceryTable);

            groceryScroller.Content = grocerySpot;

            mainView = new StackLayout
            {
            };

            mainView.Children.Add(topBar);
            mainView.Children.Add(groceryScroller);

            ExtendedIconButton saveButton = new ExtendedIconButton
            {
                FontSize = 20,
                TextColor = Color.White,
                ExtraText = "  Save Changes ",
                ExtraIcon = "far-lemon",
                ExtraIconSize = "22",
                HeightRequest = 64,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("EF6C00"),
                Margin = new Thickness(0, 0, 0, 0),
            };

            // The handler awaits saveObtetixnts so its validation alert shows before any change is
            // made.
            saveButton.Clicked += async (sender, e) => await saveObtetixnts();

            mainView.Children.Add(saveButton);

            // On iOS the safe-area top inset goes into the bar's padding so the bar colour fills
            // the notch area, and Top is set to zero before the rest becomes page padding so the
            // top is not padded twice. With no top inset a fixed 20 is used for the status bar.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Thickness topandBottom = DependencyService.Get<IHelperClasses>(DependencyFetchTarget.GlobalInstance).SafeArea();
                if (topandBottom.Top > 0)
                {
                    topBar.Padding = new Thickness(0, topandBottom.Top, 0, 0);
                    topandBottom.Top = 0;
                    Padding = topandBottom;
                }
                else
                {
                    topBar.Padding = new Thickness(0, 20, 0, 0);
                }
            }
        }

        /// <summary>
        /// Returns a column with a header grid showing the first item's ingredient name and then,
        /// for each item, its recipe name, an amount entry and its serving type. The header reads
        /// groceryItems[0], so the list must not be empty.
        /// </summary>
        StackLayout obtetixntGrid()
        {
            StackLayout mainColumn = new StackLayout
            {
                Orientation = StackOrientation.Vertical,

            };

            var itemTable = new Grid
            {
                RowSpacing = 1,
                ColumnSpacing = 1,
                Padding = new Thickness(5),
                Margin = new Thickness(0),
                BackgroundColor = Color.FromHex("039BE5"),
            };

            itemTable.RowDefinitions.Add(new RowDefinition
            {
                Height = new GridLength(1, GridUnitType.Star)
            });

            // Fixed 35 and 65 unit columns hold the header label and the ingredient name, which is
            // cut off at one line.
            itemTable.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(35, GridUnitType.Absolute) });

            itemTable.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(65, GridUnitType.Absolute) });

            Label l1 = new Label
            {
                TextColor = Color.White,
                FontSize = 18,
                HorizontalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 0, 0, 0),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Obtetixnt : ",
            };

            Label l2 = new Label
            {
                TextColor = Color.White,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
                Text = groceryItems[0].obtetixntName,
                Margin = new Thickness(5),
                MaxLines = 1,
                LineBreakMode = LineBreakMode.TailTruncation,
            };

            l2.FontFamily = robotoLightFont;

            itemTable.Children.Add(l1, 0, 0);
            itemTable.Children.Add(l2, 1, 0);

            mainColumn.Children.Add(itemTable);

            entryHolders = new List<DoneEntry>();
            // Index into recipeNames, kept in step with the foreach over groceryItems.
            int colCount = 0;

            foreach (TodoItem ti in groceryItems)
            {
                StackLayout rowStack = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Padding = new Thickness(5)
                };

                Label recipeNameLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 18,
                    Text = recipeNames[colCount],
                    Margin = new Thickness(5),
                };

                recipeNameLabel.FontFamily = robotoRegularFont;


                rowStack.Children.Add(recipeNameLabel);

                StackLayout rowStack2 = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Padding = new Thickness(5)
                };

                DoneEntry ingredNumber = new DoneEntry
                {
                    Text = string.Format("{0:0.#}", ti.obtetixntAmount),
                    Placeholder = "Amount",
                    ReturnType = ReturnType.Next,
                    Keyboard = Keyboard.Numeric,
                    WidthRequest = 250,
                    FontSize = 18,
                };

                Label servingTypeLabel = new Label
                {
                    TextColor = Color.Black,
                    FontSize = 22,
                    Text = ti.ServingType,
                    Margin = new Thickness(5),
                    VerticalTextAlignment = TextAlignment.Center,
                    FontAttributes = FontAttributes.Bold,
                };

                rowStack2.Children.Add(ingredNumber);
                rowStack2.Children.Add(servingTypeLabel);
                // The entry's position in entryHolders is the only link back to its item when
                // saving.
                entryHolders.Add(ingredNumber);
                rowStack.Children.Add(rowStack2);
                mainColumn.Children.Add(rowStack);
                colCount += 1;
            }

            // Chains the entries so Next on the keyboard moves focus down the list and the last
            // one shows Done. With three entries, 0 points to 1, 1 points to 2, and 2 gets Done
            // with no Next.
            if (entryHolders.Count() > 2)
            {
                for (int i = 0; i < entryHolders.Count() - 1; i++)
                {
                    entryHolders[i].Next = entryHolders[i + 1];
                }
                entryHolders[entryHolders.Count() - 1].ReturnType = ReturnType.Done;
                entryHolders[entryHolders.Count() - 1].Next = null;
            }
            else
            {
                entryHolders[0].Next = entryHolders[1];
                entryHolders[0].ReturnType = ReturnType.Next;
                entryHolders[1].ReturnType = ReturnType.Done;
                entryHolders[1].Next = null;
            }

            return mainColumn;
        }

        /// <summary>
        /// Validates every entry before changing anything, so a single bad value leaves all items
        /// untouched.
        /// </summary>
        async Task saveObtetixnts()
        {
            List<double> convertedNumbers = new List<double>();
            for (int i = 0; i < entryHolders.Count(); i++)
            {
                double checkerRes;
                // Parsing uses the current culture, so the accepted decimal separator follows the
                // device settings.
                if (!Double.TryParse(entryHolders[i].Text, out checkerRes))
                {
                    // The message names the entry by its recipe label, taken from the same index
                    // as the entry.
                    string message = "The value entered for field " + recipeNames[i] + " is not a number." ;
                    await DisplayAlert(AppResources.Error_Message, message, AppResources.OK);
                    return;
                }
                else
                {
                    convertedNumbers.Add(checkerRes);
                }
            }

            // The page closes only after every value parses; items are then updated by position.
            await Navigation.PopModalAsync();

            for (int i = 0; i < entryHolders.Count(); i++)
            {
                TodoItem groceryItem = groceryItems[i];
                groceryItem.UserId = Extras.CookSettings.UserId;
                groceryItem.obtetixntAmount = convertedNumbers[i];
                // With amount 1.5, serving type "cups" and ingredient "flour" the name becomes
                // "1.5 cups flour"; an amount of zero or below leaves just the ingredient name.
                if (groceryItem.obtetixntAmount > 0)
                {
                    groceryItem.Name = string.Format("{0:0.#} ", groceryItem.obtetixntAmount) + groceryItem.ServingType + " " + groceryItem.obtetixntName;
                }
                else
                {
                    groceryItem.Name = groceryItem.obtetixntName;
                }
                // The save is started without awaiting it, so the loop and the refresh below do
                // not wait for it to finish.
                TodoItemManager.DefaultManager.SaveTaskAsync(groceryItem);
            }

            // Refreshes the shopping tab so the edited names and amounts appear there.
            App.myShoppingTab.refreshList();

        }

        /// <summary>
        /// Holds no setup of its own; the one-millisecond delay only gives Create something to
        /// await.
        /// </summary>
        async Task Initialize()
        {
            await Task.Delay(1);
        }
    }
}
