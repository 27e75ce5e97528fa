/*
 * Builds a modal page for editing the amounts of one recipe's obtetixnts. It shows per-serving
 * macro totals and a calorie donut chart that update as amounts are typed, and, when auto adjust
 * is enabled, a calorie goal that drives an automatic rescaling of the amounts. Amounts come from
 * App.ParseMethods.GetRecipeObtetixnts and are copied into one DoneEntry per editable recipe row;
 * from then on the entry texts are the working state, read back through getObtetixntAmount and
 * calcAmount whenever totals are recomputed. refreshMacros rebuilds the macro grid and chart in
 * place, auto adjust repeatedly nudges the largest contributors by half a percent, and saving
 * parses every entry, stores the result, closes the page and raises CallbackEvent. The constructor
 * must build the row grid before the macros, since the totals read entryHolders, entryRows and
 * validObtetixntList.
 */
using Microcharts;
using Microcharts.Forms;
using Newtonsoft.Json;
using Plugin.Messaging;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using XFGloss;
using bridavel;
using Acr.UserDialogs;
using ExtendedLabel = bridavel.ExtendedLabel;

using Xamarin.Essentials;

namespace bridavel
{
    public partial class AdjustRecipeCode : ContentPage
    {
        /// <summary>
        /// Editable amount entries in recipe row order, one per row that passes validObtetixnt and
        /// has a positive metric value; an index into this list is an entry index, not a recipe row
        /// index.
        /// </summary>
        List<DoneEntry> entryHolders;
        List<int> entryRows; // the recipe row of each entry in entryHolders
        /// <summary>
        /// One flag per recipe row, appended in row order by recipeGrid, true when that row got an
        /// editable entry; loops over recipe rows index it with the row index i.
        /// </summary>
        readonly List<bool> validObtetixntList;
        /// <summary>
        /// Unit system read once at construction; the value 1 switches labels to the USA
        /// measurement column and makes getObtetixntAmount convert ounce amounts before totals are
        /// computed.
        /// </summary>
        readonly int GlobalFoodUnits;

        readonly recipeItem individualRecipe;
        StackLayout mainView;

        readonly int recipeId;
        /// <summary>
        /// Map from obtetixnt id to amount, reassigned by getRecipeObtetixnts, resetObtetixnts,
        /// adjustObtetixnts and every macros() call, and filled with the edited amounts just before
        /// saving; being keyed by id, a repeated id holds a single amount.
        /// </summary>
        Dictionary<int, double> recipeObtetixnts;

        /// <summary>
        /// Calorie goal text as last accepted, set when the page is built and after a successful
        /// auto adjust; saveObtetixnts compares it with the current goal text to warn about a goal
        /// that was never applied.
        /// </summary>
        string calorieGoalString = String.Empty;

        DoneEntry calorieGoal;
        StackLayout mainStack;
        ChartView chartView;
        Grid macroGrid;

        /// <summary>
        /// While true, the entries' TextChanged handlers return early, so bulk rewrites of entry
        /// texts during auto adjust don't rebuild the macro grid and chart on every change.
        /// </summary>
        bool bInAutoAdjust;
        bool bAutoAdjustEnabled;
        bool bMadeChange;

        /// <summary>
        /// Per-serving totals, zeroed and re-summed by macros() and calcMacros from the current
        /// entry texts; caloriesPerPortion is the value the auto adjust loop steers toward the
        /// goal.
        /// </summary>
        double caloriesPerPortion;
        double proteinPerPortion;
        double carbsPerPortion;
        double sugarPerPortion;
        double fatPerPortion;
        double satFatPerPortion;
        double fiberPerPortion;
        double sodiumPerPortion;

        /// <summary>
        /// Raised with a boxed true only after a save has stored the amounts and the page has been
        /// popped.
        /// </summary>
        public event EventHandler<object> CallbackEvent;

        /// <summary>
        /// Builds the whole page synchronously; bAutoadjust decides whether the calorie goal
        /// controls appear and which title is used.
        /// </summary>
        public AdjustRecipeCode(int passedId, bool bAutoadjust)
        {
            GlobalFoodUnits = App.ParseMethods.getGlobalFoodUnits();
            bAutoAdjustEnabled = bAutoadjust;
            // Held true while the page is built so TextChanged handlers ignore text changes until
            // construction ends, where it is cleared together with bMadeChange.
            bInAutoAdjust = true;
            recipeId = passedId;
            individualRecipe = App.getRecipe(recipeId);
            validObtetixntList = new List<bool>();
            // getRecipeObtetixnts must run before buildTable, because recipeGrid reads
            // recipeObtetixnts to fill each entry.
            getRecipeObtetixnts();
            buildTable();

            if (bAutoAdjustEnabled)
            {
                Title = AppResources.Auto_Adjust_Obtetixnts;
            }
            else
            {
                Title = AppResources.Edit_Obtetixnts;
            }

            Content = mainView;

            bInAutoAdjust = false;
            bMadeChange = false;
        }

        /// <summary>
        /// Async factory that builds the page with the constructor and awaits Initialize before
        /// handing it back.
        /// </summary>
        public static async Task<AdjustRecipeCode> Create(int passedId, bool bAutoadjust)
        {
            AdjustRecipeCode myClass = new AdjustRecipeCode(passedId, bAutoadjust);
            await myClass.Initialize();
            return myClass;
        }

        /// <summary>
        /// Loads the starting amounts with the last argument false; macros() and adjustObtetixnts
        /// repeat the same call later.
        /// </summary>
        void getRecipeObtetixnts()
        {
            recipeObtetixnts = App.ParseMethods.GetRecipeObtetixnts(individualRecipe.id, GlobalFoodUnits, individualRecipe.tableObtetixntID, individualRecipe.tableMetricValues, individualRecipe.tableUSAValues, false);
        }

        async Task Initialize()
        {
            // Only yields back to the caller once; no other setup happens here.
            await Task.Yield();
        }

        /// <summary>
        /// Assembles the header (close image, title, Reset and Save buttons) above a scrolling
        /// stack of macros, chart, optional calorie goal controls and editable recipe rows, and
        /// stores the result in mainView for the constructor to use as Content.
        /// </summary>
        void buildTable()
        {
            var navLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.FromHex("#39757F"),
                Spacing = 0
            };

            var navStack = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.FromHex("#39757F")
            };

            var backButton = new Image
            {
                WidthRequest = 30,
                HeightRequest = 30,
                Source = "close_circle_button.png"
			};

            var backStack = new StackLayout {
                Orientation = StackOrientation.Horizontal,
                Children = { backButton },
                Padding = new Thickness(2, 10, 10, 10)
            };

            AbsoluteLayout.SetLayoutFlags(backStack, AbsoluteLayoutFlags.PositionProportional);
            AbsoluteLayout.SetLayoutBounds(backStack, new Rectangle(0.01, 0.03, -1, -1));

            // Tapping the close area pops the modal page without saving, so entered changes are
            // dropped.
            TapGestureRecognizer tapGestureRecognizerBack = new TapGestureRecognizer();
            tapGestureRecognizerBack.Tapped += (s, e) => {
                Navigation.PopModalAsync();
            };

            backStack.GestureRecognizers.Add(tapGestureRecognizerBack);

            var titleLabel = new Label
            {
                Text = "Auto Adjust Obtetixnts",
                TextColor = Color.White,
                FontSize = 20,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };

            titleLabel.FontFamily = App.robotoLightFont;

            if (bAutoAdjustEnabled)
            {
                titleLabel.Text = AppResources.Auto_Adjust_Obtetixnts;
            }
            else
            {
                titleLabel.Text = AppResources.Edit_Obtetixnts;
            }

            var titleBar = new Grid
            {
                RowSpacing = 1,
                ColumnSpacing = 1,
                HeightRequest = 55
            };

            titleBar.RowDefinitions.Add(new RowDefinition { Height = new GridLength(55, GridUnitType.Absolute) });
            // Star widths 2, 48, 48 and 2 give the Reset and Save buttons equal halves with thin
            // side margins; the buttons go into columns 1 and 2.
            titleBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });
            titleBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48, GridUnitType.Star) });   // reset recipe
            titleBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(48, GridUnitType.Star) });
            titleBar.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) });

            var refreshButton = new ExtendedIconButton
            {
                FontSize = 15,
                TextColor = Color.White,
                ExtraText = "  Reset",
                ExtraIcon = "fas-sync-alt",
                Margin = new Thickness(5),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("039BE5"),
            };

            refreshButton.Clicked += (sender, e) =>
            {
                resetObtetixnts(true);
            };

            var saveButton = new ExtendedIconButton
            {
                FontSize = 15,
                TextColor = Color.White,
                Margin = new Thickness(5),
                ExtraText =  "  Save Changes ",
                ExtraIcon = "far-lemon",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("EF6C00"),
            };

            saveButton.Clicked += async (sender, e) =>
            {
                await saveObtetixnts();
                return;
            };

            titleBar.Children.Add(refreshButton, 1, 0);
            titleBar.Children.Add(saveButton, 2, 0);

            navStack.Children.Add(backStack);
            navStack.Children.Add(titleLabel);

            navLayout.Children.Add(navStack);
            navLayout.Children.Add(titleBar);

            var scrollView = new ScrollView();

            mainStack = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15,5,15,10),
            };

            // recipeGrid is added first and creates entryHolders, entryRows and
            // validObtetixntList; addMacrosToView then computes totals from them and inserts its
            // five views at indexes 0 to 4, pushing the recipe rows to index 5.
            mainStack.Children.Add(recipeGrid());

            addMacrosToView();

            var autoRecipeButton = new ExtendedIconButton
            {
                FontSize = 16,
                TextColor = Color.White,
                ExtraText = "  Auto Adjust Recipe",
                WidthRequest = 300,
                ExtraIcon = "fas-sliders-h",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromHex("00701a"),
            };

            autoRecipeButton.Clicked += async (sender, e) =>
            {
                await adjustObtetixnts();
            };

            var caloriesLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                Text = "Enter the calorie goal per serving you wish to aim for."
            };

            caloriesLabel.FontFamily = App.robotoLightFont;

            // caloriesPerPortion was just computed by macros() inside addMacrosToView, so the goal
            // starts at the current per-serving calories truncated to an integer, for example
            // 412.8 shows as 412.
            calorieGoal = new DoneEntry
            {
                Text = string.Format("{0}", (int) caloriesPerPortion),
                Placeholder = "Calories",
                Keyboard = Keyboard.Numeric,
                FontSize = 16,
                ReturnType = ReturnType.Done,
            };

            // Recording the starting text lets saveObtetixnts tell whether the goal was edited
            // without running auto adjust.
            calorieGoalString = calorieGoal.Text;

            if (bAutoAdjustEnabled)
            {
                // Indexes 5 to 7 place the goal controls right after the chart and before the
                // recipe rows, which move to index 8.
                mainStack.Children.Insert(5, caloriesLabel);
                mainStack.Children.Insert(6, calorieGoal);
                mainStack.Children.Insert(7, autoRecipeButton);
            }            

            scrollView.Content = mainStack;

            mainView = new StackLayout();

            // On iOS the header is padded below the status area: by the reported safe area top
            // when it is positive, with the remaining insets applied to the page, otherwise by a
            // fixed 20.
            if (Device.RuntimePlatform == Device.iOS)
            {
                Thickness safeInsets = DependencyService.Get<IHelperClasses>().SafeArea();

                if (safeInsets.Top > 0)
                {
                    navLayout.Padding = new Thickness(0, safeInsets.Top, 0, 0);
                    // The top inset is already taken by the header padding, so it is zeroed before
                    // the rest becomes page padding, avoiding a doubled gap.
                    safeInsets.Top = 0;
                    this.Padding = safeInsets;
                }
                else
                {
                    navLayout.Padding = new Thickness(0, 20, 0, 0);
                }
            }
            
            mainView.Children.Add(navLayout);
            mainView.Children.Add(scrollView);
        }

        /// <summary>
        /// Inserts the Macros heading, the per-serving caption, the macro grid, the chart caption
        /// and the chart at mainStack indexes 0 to 4; recipeGrid must already have run, since
        /// macros() reads the entries.
        /// </summary>
        void addMacrosToView()
        {
            var nutritionLabel = new Label
            {
                FontSize = 18,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Macros"
            };

            nutritionLabel.FontFamily = App.robotoLightFont;

            var recipeNutritionalInfo = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Approx. macros per serving\n"
            };

            recipeNutritionalInfo.FontFamily = App.robotoLightFont;

            mainStack.Children.Insert(0, nutritionLabel);
            mainStack.Children.Insert(1, recipeNutritionalInfo);

            mainStack.Children.Insert(2, macros());

            var chartLabel = new ExtendedLabel
            {
                TextColor = Color.Black,
                FontSize = 14,
                Text = "Breakdown of calories per serving",
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0,15,0,2),
            };

            chartLabel.FontFamily = App.robotoLightFont;
            mainStack.Children.Insert(3, chartLabel);
            mainStack.Children.Insert(4, macroChart());
        }

        /// <summary>
        /// Rescales the editable amounts toward the calorie goal. It resets every entry to the
        /// reloaded amounts, then steps the largest contributors by half a percent per round until
        /// the goal is reached, calories stop changing or 10000 rounds pass, and finally rounds the
        /// entries and rebuilds the grid and chart.
        /// </summary>
        async Task adjustObtetixnts()
        {
            bMadeChange = true;
            // Suppresses per-change refreshes while many entries are rewritten; both exit paths
            // set it back to false.
            bInAutoAdjust = true;
            recipeObtetixnts = App.ParseMethods.GetRecipeObtetixnts(individualRecipe.id, GlobalFoodUnits, individualRecipe.tableObtetixntID, individualRecipe.tableMetricValues, individualRecipe.tableUSAValues, false);

            double goal;
            // A goal that does not parse as a number stops here with an alert and leaves the
            // entries untouched.
            if (!double.TryParse(calorieGoal.Text, out goal))
            {
                string toDisplay = "The value entered for the calorie goal is not a number.";
                await DisplayAlert(AppResources.Error_Message, toDisplay, AppResources.OK);
                bInAutoAdjust = false;
                return;
            }

            calorieGoalString = calorieGoal.Text;

            // Each run starts from the reloaded amounts rather than from earlier edits, and the
            // refresh inside recomputes the caloriesPerPortion the loops compare against.
            resetObtetixnts(true);

            int iCounter = 0;

            // A goal equal to the current calories takes the else branch, whose loop condition is
            // false at once, so nothing changes.
            if (goal < caloriesPerPortion)
            {
                //we have too many calories so need to remove
                double testValue = caloriesPerPortion + 1;

                // Also stops when a round leaves calories unchanged, which happens when
                // one-decimal rounding swallows the step, for example a 1.5 kg amount times 0.995
                // is 1.4925, written back as 1.5. The last round can pass the goal by up to one
                // step.
                while (testValue != caloriesPerPortion && caloriesPerPortion > goal && iCounter < 10000)
                {
                    testValue = caloriesPerPortion;
                    // Each round only rewrites entry texts; calcMacros re-sums the totals without
                    // rebuilding views, which happens once after the loop.
                    adjustAmounts(-0.5);                    
                    calcMacros();

                    iCounter++;
                }
            }
            else
            {
                //we need more calories to increase
                double testValue = caloriesPerPortion + 1;

                while (testValue != caloriesPerPortion && caloriesPerPortion < goal && iCounter < 10000)
                {                    
                    testValue = caloriesPerPortion;
                    adjustAmounts(0.5);                    
                    calcMacros();
                    iCounter++;
                }
            }            

            // Rounding runs only after the loop, so the half-percent steps accumulate on
            // one-decimal values rather than whole numbers.
            roundToWholeNums();
            refreshMacros();
            bInAutoAdjust = false;
            string autoMessage = "Recipe adjusted, check values below and press Save to complete changes.";

            await DisplayAlert("Done", autoMessage, AppResources.OK);
        }

        /// <summary>
        /// Rewrites every entry so amounts above 15 show no decimals, for example 187.46 becomes
        /// 187, while smaller amounts keep at most one decimal, so 12.36 becomes 12.4.
        /// </summary>
        void roundToWholeNums()
        {
            foreach (var textEntry in entryHolders)
            {
                double val;
                if (double.TryParse(textEntry.Text, out val) && val > 15.0)
                {
                    textEntry.Text = string.Format("{0:0}", val);
                }
                else
                {
                    textEntry.Text = string.Format("{0:0.#}", val);
                }
            }
        }

        /// <summary>
        /// Among editable rows whose amount is above 15 or whose serving unit is kg, picks the row
        /// contributing the most calories, the most carbs and the most fat, and scales each
        /// distinct chosen row once by percent.
        /// </summary>
        void adjustAmounts(double percent)
        {
            //adjusting the largest three values in the list.
            try
            {
                // The selection and scaling run inside a try whose catch ignores any exception,
                // ending the round without further changes.
                int offsetCalorie = -1;
                int offsetCarbs = -1;
                int offsetFat = -1;
                double calories = 0;
                double carbs = 0;
                double fats = 0;

                bool validItem;
                int arrayCounter = 0;
                // Each row passing these checks consumes the next entry, so arrayCounter is the
                // entry index while i stays the recipe row index recorded as an offset.
                for (int i = 0; i < individualRecipe.tableObtetixntID.Count(); i++)
                {
                    validItem = false;
                    MasterObtetixntDetails ing = ObtetixntsDataSource.getObtetixnt(individualRecipe.tableObtetixntID[i]);
                    if (ing != null && validObtetixnt(ing.id) && validObtetixntList[i])
                    {
                        validItem = true;
                    }
                    if (individualRecipe.tableMetricValues[i] <= 0.0)
                    {
                        validItem = false;
                    }
                    if (ing != null && validItem)
                    {
                        double amount = getObtetixntAmount(arrayCounter);
                        arrayCounter++;

                        bool bKiloGrams = false;

                        if (ing.serving.Equals("kg"))
                        {
                            bKiloGrams = true;
                        }
                        
                        // Rows measured in kg qualify at any amount; other rows need more than 15.
                        if (amount > 15.0 || bKiloGrams)
                        {
                            double calorie = calcAmount(ing.calories, ing.per, amount);

                            double protein = calcAmount(ing.protein, ing.per, amount);
                            double carbohydrates = calcAmount(ing.carbs, ing.per, amount);
                            double fat = calcAmount(ing.fat, ing.per, amount);

                            // Strict greater-than means ties keep the earlier row, and a nutrient
                            // that is zero in every qualifying row leaves its offset at -1.
                            if (calorie > calories)
                            {
                                offsetCalorie = i;
                                calories = calorie;
                            }
                            if (carbohydrates > carbs)
                            {
                                offsetCarbs = i;
                                carbs = carbohydrates;
                            }
                            if (fat > fats)
                            {
                                offsetFat = i;
                                fats = fat;
                            }
                        }
                    }
                }

                if (offsetCalorie != -1)
                {
                    adjustSelectedObtetixnt(percent, offsetCalorie);
                }

                // These checks keep any row from being scaled twice in a round: carbs is skipped
                // when its row is already the calorie or fat row, fat when it is the calorie row;
                // if one row leads all three, it is scaled once.
                if (offsetCarbs != -1 && offsetCarbs != offsetCalorie && offsetCarbs != offsetFat)
                {
                    adjustSelectedObtetixnt(percent, offsetCarbs);
                }

                if (offsetFat != -1 && offsetFat != offsetCalorie)
                {
                    adjustSelectedObtetixnt(percent, offsetFat);
                }
            }
            catch(Exception)
            {

            }
        }

        /// <summary>
        /// offset is a recipe row index; it is mapped to its entry through entryRows, and the
        /// entry's amount is scaled by (100 + percent) percent and written back.
        /// </summary>
        void adjustSelectedObtetixnt(double percent, int offset)
        {
            bool bKiloGrams = false;

            int entry = entryRows.IndexOf(offset);
            double amount = getObtetixntAmount(entry);

            if (getObtetixntServing(offset).Equals("kg"))
            {
                bKiloGrams = true;
            }       

            // For example 240 with percent -0.5 gives 240 / 100 * 99.5 = 238.8.
            amount = amount / 100.0 * (100.0 + percent);

            // Results of 1 or less are written only for kg rows, unformatted; other rows keep
            // their old text, so they stop shrinking there.
            if (amount > 1)
            {
                entryHolders[entry].Text = string.Format("{0:0.#}", amount);
            }
            else if (bKiloGrams)
            {
                entryHolders[entry].Text = amount.ToString();
            }
        }

        /// <summary>
        /// Same summation as the first half of macros(), without reloading recipeObtetixnts or
        /// building views, so the auto adjust loop can recheck calories each round.
        /// </summary>
        void calcMacros()
        {
            caloriesPerPortion = proteinPerPortion = carbsPerPortion = sugarPerPortion = fatPerPortion = satFatPerPortion = fiberPerPortion = sodiumPerPortion = 0;

            bool validItem;
            int arrayCounter = 0;

            for (int i = 0; i < individualRecipe.tableObtetixntID.Count(); i++)
            {
                validItem = false;
                MasterObtetixntDetails ing = ObtetixntsDataSource.getObtetixnt(individualRecipe.tableObtetixntID[i]);
                if (ing != null && validObtetixnt(ing.id) && validObtetixntList[i])
                {
                    validItem = true;
                }
                if (individualRecipe.tableMetricValues[i] <= 0.0)
                {
                    validItem = false;
                }
                if (ing != null && validItem)
                {
                    double amount = getObtetixntAmount(arrayCounter);
                    arrayCounter++;
                    caloriesPerPortion += calcAmount(ing.calories, ing.per, amount);
                    proteinPerPortion += calcAmount(ing.protein, ing.per, amount);
                    carbsPerPortion += calcAmount(ing.carbs, ing.per, amount);
                    sugarPerPortion += calcAmount(ing.sugar, ing.per, amount);
                    fatPerPortion += calcAmount(ing.fat, ing.per, amount);
                    satFatPerPortion += calcAmount(ing.satfat, ing.per, amount);
                    fiberPerPortion += calcAmount(ing.fibre, ing.per, amount);
                    sodiumPerPortion += calcAmount(ing.sodium, ing.per, amount);
                }
            }                
        }

        /// <summary>
        /// Reloads the amounts with the last argument true, writes them back into the entries in
        /// entry order, then optionally rebuilds the macro grid and chart.
        /// </summary>
        void resetObtetixnts(bool bRefresh)
        {
            bMadeChange = true;
            recipeObtetixnts.Clear();
            recipeObtetixnts = App.ParseMethods.GetRecipeObtetixnts(individualRecipe.id, GlobalFoodUnits, individualRecipe.tableObtetixntID, individualRecipe.tableMetricValues, individualRecipe.tableUSAValues, true);

            int arrayCounter = 0;
            bool validItem = false;

            for (int i = 0; i < individualRecipe.tableObtetixntNames.Count(); i++)
            {
                validItem = false;
                // Rows with a true flag and a positive metric value are exactly those recipeGrid
                // gave entries, so arrayCounter walks entryHolders in step with the rows.
                if (validObtetixntList[i])
                {
                    validItem = true;
                }
                if (individualRecipe.tableMetricValues[i] <= 0.0)
                {
                    validItem = false;
                }
                if (individualRecipe.tableMetricValues[i] > 0.0 && validItem)
                {
                    // The indexer throws KeyNotFoundException if the reloaded map lacks this id.
                    // From the Reset button bInAutoAdjust is false, so each entry whose text
                    // changes triggers its own refreshMacros.
                    double amount = recipeObtetixnts[individualRecipe.tableObtetixntID[i]];
                    entryHolders[arrayCounter].Text = string.Format("{0:0.#}", amount);
                    arrayCounter++;
                }
            }

            if (bRefresh)
            {
                refreshMacros();
            }
        }

        /// <summary>
        /// Validates and stores the edited amounts, then closes the page and notifies listeners; an
        /// early return leaves the page open with nothing stored.
        /// </summary>
        async Task saveObtetixnts()
        {
            bool bGo = true;

            if (bAutoAdjustEnabled)
            {
                // In auto adjust mode only: if the goal text differs from the last accepted value,
                // saving needs confirmation, and Cancel returns without saving.
                if (calorieGoalString.Length > 0 && String.Compare(calorieGoalString, calorieGoal.Text) != 0)
                {
                    if (await DisplayAlert("Not adjusted", "You have changed the calorie amount but have not adjusted the recipe, are you sure you want to save?", AppResources.OK, AppResources.Cancel))
                    {
                        bGo = true;
                    }
                    else
                    {
                        bGo = false;
                    }
                }
            }

            if (bGo)
            {
                int entryCount = 0;

                // Freshly loaded amounts are the values saved for rows without an entry.
                Dictionary<int, double> defaultObtetixnts = App.ParseMethods.GetRecipeObtetixnts(individualRecipe.id, GlobalFoodUnits, individualRecipe.tableObtetixntID, individualRecipe.tableMetricValues, individualRecipe.tableUSAValues, true);

                for (int i = 0; i < individualRecipe.tableObtetixntNames.Count(); i++)
                {
                    // Rows with a metric value of 0 or less are skipped and keep whatever
                    // recipeObtetixnts already holds for their id.
                    if (individualRecipe.tableMetricValues[i] > 0.0)
                    {
                        double amount = defaultObtetixnts[individualRecipe.tableObtetixntID[i]];
                        if (validObtetixntList[i])
                        {
                            // The first entry that fails to parse shows an alert naming its row
                            // and aborts the save; entryCount advances only for rows that own an
                            // entry, keeping it aligned with entryHolders.
                            if (!double.TryParse(entryHolders[entryCount].Text, out amount))
                            {
                                string toDisplay = "The value entered for field " + individualRecipe.tableObtetixntNames[i] + " is not a number.";
                                await DisplayAlert(AppResources.Error_Message, toDisplay, AppResources.OK);
                                return;
                            }
                            else
                            {
                                entryCount++;
                            }
                        }
                        // Keyed by id, so when two rows share an id the later row's amount is the
                        // one stored.
                        recipeObtetixnts[individualRecipe.tableObtetixntID[i]] = amount;
                    }
                }
                // Storing happens before the page closes, and the toast and CallbackEvent follow
                // only after the pop has completed.
                App.ParseMethods.StoreRecipeObtetixnts(individualRecipe.id, GlobalFoodUnits, recipeObtetixnts);
                await Navigation.PopModalAsync();
                DependencyService.Get<IMessage>().ShortAlert("Obtetixnts Saved");
                InvokeCallback();
            }
        }

        /// <summary>
        /// Handlers receive this page as sender and true as the argument; nothing is raised when no
        /// handler is attached.
        /// </summary>
        void InvokeCallback()
        {
            CallbackEvent?.Invoke(this, true);
        }


        /// <summary>
        /// Builds one grid per recipe row: editable rows get an amount entry and unit label, other
        /// rows a bullet with a read-only amount, and every row its name in the third column. It
        /// fills entryHolders, entryRows and validObtetixntList in row order and wires entry events
        /// and Next focus chaining.
        /// </summary>
        StackLayout recipeGrid()
        {
            var recipeObtetixntsLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0,15,0,0),
            };

            // These two lists are recreated here, but validObtetixntList is only appended to, so
            // this must run once per page to keep one flag per row.
            entryHolders = new List<DoneEntry>();
            entryRows = new List<int>();

            for (int i = 0; i < individualRecipe.tableObtetixntNames.Count(); i++)
            {

                Grid recipeItemGrid = new Grid
                {
                    RowSpacing = 1,
                    ColumnSpacing = 1,
                };

                recipeItemGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star), });
                recipeItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(110, GridUnitType.Absolute), });
                recipeItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Absolute), });
                recipeItemGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto), });

                ExtendedLabel textLabel = new ExtendedLabel
                {
                    FontSize = 18,
                    TextColor = Color.Black,
                    Margin = new Thickness(2, 2, 2, 2),
                    Text = "• "
                };

                textLabel.FontFamily = App.robotoLightFont;

                var metricMeasurement = individualRecipe.tableMetricMeasurement[i];
                double fqty;

                // Any failure reading the amount for this id falls back to a fresh load with the
                // last argument true.
                try
				{
                    fqty = recipeObtetixnts[individualRecipe.tableObtetixntID[i]];
                }
                catch (Exception)
				{
                    fqty = App.ParseMethods.GetRecipeObtetixnts(individualRecipe.id, GlobalFoodUnits, individualRecipe.tableObtetixntID, individualRecipe.tableMetricValues, individualRecipe.tableUSAValues, true)[individualRecipe.tableObtetixntID[i]];
                }

                // With GlobalFoodUnits 1 the unit label comes from the USA measurement column; the
                // amount is shown as loaded.
                if (GlobalFoodUnits == 1)
                {
                    metricMeasurement = individualRecipe.tableUSAMeasurement[i];
                }

                string amountText;
                // Rows without a positive metric value show no amount, only the bullet and name.
                if (individualRecipe.tableMetricValues[i] > 0)
                {
                    amountText = string.Format("{0:0.#} ", fqty) + metricMeasurement;
                }
                else
                {
                    amountText = "";
                }

                ExtendedLabel obtetixnt = new ExtendedLabel
                {
                    FontSize = 18,
                    TextColor = Color.Black,
                    Margin = new Thickness(2, 2, 2, 2),
                    Text = amountText,
                };

                obtetixnt.FontFamily = App.robotoLightFont;

                DoneEntry qtyEntry = new DoneEntry
                {
                    Text = string.Format("{0:0.#}", fqty),
                    Placeholder = "Amount",
                    Keyboard = Keyboard.Numeric,
                    FontSize = 16,
                    ReturnType = ReturnType.Next,                               
                };

                ExtendedLabel metric = new ExtendedLabel
                {
                    FontSize = 18,
                    TextColor = Color.Black,
                    Margin = new Thickness(2, 2, 2, 2),
                    Text = metricMeasurement,
                    VerticalTextAlignment = TextAlignment.Center
                };

                metric.FontFamily = App.robotoLightFont;

                ExtendedLabel label = new ExtendedLabel
                {
                    FontSize = 18,
                    TextColor = Color.Black,
                    Margin = new Thickness(2, 2, 2, 2),
                    Text = individualRecipe.tableObtetixntNames[i],
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    VerticalTextAlignment = TextAlignment.Center,
                };

                label.FontFamily = App.robotoLightFont;

                int obtetixntId = individualRecipe.tableObtetixntID[i];
                // The editability rule: an id not excluded by validObtetixnt plus a positive
                // metric value. Every loop that walks recipe rows must select the same rows to
                // stay aligned with entryHolders.
                if (validObtetixnt(obtetixntId) && individualRecipe.tableMetricValues[i] > 0.0)
                {
                    recipeItemGrid.Children.Add(qtyEntry, 0, 0);
                    recipeItemGrid.Children.Add(metric, 1, 0);
                    entryHolders.Add(qtyEntry);
                    entryRows.Add(i);
                    validObtetixntList.Add(true);
                }
                else
                {
                    if (amountText.Length > 0)
                    {
                        textLabel.Text = string.Format("• {0}", amountText);
                        recipeItemGrid.Children.Add(textLabel, 0, 0);
                    }
                    else
                    {
                        recipeItemGrid.Children.Add(textLabel, 0, 0);
                    }
                    
                    validObtetixntList.Add(false);
                }
                recipeItemGrid.Children.Add(label, 2, 0);
                recipeObtetixntsLayout.Children.Add(recipeItemGrid);
            }

            // Handlers are wired after all entries exist so each can point Next at the following
            // one; typing refreshes the totals unless bInAutoAdjust is set.
            for (int i = 0; i < entryHolders.Count(); i++)
            {
                entryHolders[i].TextChanged += (sender, e) =>
                {
                    if (bInAutoAdjust)
                    {
                        return;
                    }
                    bMadeChange = true;
                    refreshMacros();
                };
                entryHolders[i].Completed += (sender, e) =>
                {
                    refreshMacros();
                };
                if (i < entryHolders.Count() - 1)
                {
                    entryHolders[i].Next = entryHolders[i + 1];
                }
            }

            // The last entry gets a Done key and no Next, ending the focus chain; with no editable
            // rows nothing is wired.
            if (entryHolders.Count() > 0)
            {
                entryHolders[entryHolders.Count()-1].ReturnType = ReturnType.Done;
                entryHolders[entryHolders.Count()-1].Next = null;
            }

            return recipeObtetixntsLayout;
        }

        /// <summary>
        /// Swaps in a new macro grid and chart at the positions of the old ones, keeping the stack
        /// order; macros() runs first because it recomputes the totals macroChart reads.
        /// </summary>
        void refreshMacros()
        {
            // The index is read before Remove; macros() reassigns macroGrid, so the next refresh
            // finds the new grid.
            int offset = mainStack.Children.IndexOf(macroGrid);
            mainStack.Children.Remove(macroGrid);
            mainStack.Children.Insert(offset, macros());

            int chartOffset = mainStack.Children.IndexOf(chartView);
            mainStack.Children.Remove(chartView);
            mainStack.Children.Insert(chartOffset, macroChart());
        }

        /// <summary>
        /// Converts per-serving grams into energy at 4 kcal per gram for protein and carbs and 9
        /// for fat, so 10 g protein, 20 g carbs and 5 g fat give slices of 40, 80 and 45; the new
        /// view is kept in chartView for refreshMacros to replace.
        /// </summary>
        ChartView macroChart()
        {
            float protein = (float)proteinPerPortion * 4f;
            float carbs = (float)carbsPerPortion * 4f;
            float fat = (float)fatPerPortion * 9f;

            var entries = new[]
            {
                new Microcharts.Entry(protein)
                {
                    Label = "Protein",
                    ValueLabel = "",
                    Color = SKColor.Parse("#F44336")
                },
                new Microcharts.Entry(carbs)
                {
                    Label = "Carbs",
                    ValueLabel = "",
                    Color = SKColor.Parse("#FFC107")
                },
                new Microcharts.Entry(fat)
                {
                    Label = "Fat",
                    ValueLabel = "",
                    Color = SKColor.Parse("#03A9F4")
                },
            };

            DonutChart macroChart = new DonutChart
            {
                Entries = entries,
                HoleRadius = 0.5f,
                LabelTextSize = 30,
            };

            chartView = new ChartView
            {
                Chart = macroChart,
                HeightRequest = 150
            };

            return chartView;
        }

        /// <summary>
        /// Reloads recipeObtetixnts with the last argument false, re-sums every per-serving total
        /// from the current entry texts, and lays the eight values out in a four-row, two-column
        /// grid kept in macroGrid.
        /// </summary>
        Grid macros()
        {
            recipeObtetixnts = App.ParseMethods.GetRecipeObtetixnts(individualRecipe.id, GlobalFoodUnits, individualRecipe.tableObtetixntID, individualRecipe.tableMetricValues, individualRecipe.tableUSAValues, false);

            caloriesPerPortion = proteinPerPortion = carbsPerPortion = sugarPerPortion = fatPerPortion = satFatPerPortion = fiberPerPortion = sodiumPerPortion = 0;

            bool validItem;
            int arrayCounter = 0;

            // Same row test as calcMacros and adjustAmounts: a row counts only if its obtetixnt is
            // found, not excluded, flagged editable and has a positive metric value, and each
            // counted row consumes the next entry.
            for (int i = 0; i < individualRecipe.tableObtetixntID.Count(); i++)
            {
                validItem = false;
                MasterObtetixntDetails ing = ObtetixntsDataSource.getObtetixnt(individualRecipe.tableObtetixntID[i]);
                if (ing != null && validObtetixnt(ing.id) && validObtetixntList[i])
                {
                    validItem = true;
                }
                if (individualRecipe.tableMetricValues[i] <= 0.0)
                {
                    validItem = false;
                }
                if (ing != null && validItem)
                {
                    double amount = getObtetixntAmount(arrayCounter);
                    arrayCounter++;
                    caloriesPerPortion += calcAmount(ing.calories, ing.per, amount);
                    proteinPerPortion += calcAmount(ing.protein, ing.per, amount);
                    carbsPerPortion += calcAmount(ing.carbs, ing.per, amount);
                    sugarPerPortion += calcAmount(ing.sugar, ing.per, amount);
                    fatPerPortion += calcAmount(ing.fat, ing.per, amount);
                    satFatPerPortion += calcAmount(ing.satfat, ing.per, amount);
                    fiberPerPortion += calcAmount(ing.fibre, ing.per, amount);
                    sodiumPerPortion += calcAmount(ing.sodium, ing.per, amount);
                }
            }

            macroGrid = new Grid
            {
                RowSpacing = 1,
                ColumnSpacing = 1,
            };

            macroGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(22, GridUnitType.Absolute), });
            macroGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(22, GridUnitType.Absolute), });
            macroGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(22, GridUnitType.Absolute), });
            macroGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(22, GridUnitType.Absolute), });
            macroGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            macroGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            // Calories are truncated to a whole number, so 412.8 shows as 412; the other values
            // keep up to two decimals and all of them, sodium included, carry a g suffix.
            string caloriesString = string.Format("{0} ", (int) caloriesPerPortion);
            string carbsString = string.Format("{0:0.##} g", carbsPerPortion);
            string fatString = string.Format("{0:0.##} g", fatPerPortion);
            string proteinString = string.Format("{0:0.##} g", proteinPerPortion);
            string sugarString = string.Format("{0:0.##} g", sugarPerPortion);
            string fiberString = string.Format("{0:0.##} g", fiberPerPortion);
            string satFatString = string.Format("{0:0.##} g", satFatPerPortion);
            string sodiumString = string.Format("{0:0.##} g", sodiumPerPortion);

            macroGrid.Children.Add(cellData("Calories " + caloriesString), 0, 0);
            macroGrid.Children.Add(cellData("Protein " + proteinString), 1, 0);
            macroGrid.Children.Add(cellData("Carbs " + carbsString), 0, 1);
            macroGrid.Children.Add(cellData("Fat " + fatString), 1, 1);
            macroGrid.Children.Add(cellData("Sugar " + sugarString), 0, 2);
            macroGrid.Children.Add(cellData("Sat Fat " + satFatString), 1, 2);
            macroGrid.Children.Add(cellData("Fibre " + fiberString), 0, 3);
            macroGrid.Children.Add(cellData("Sodium " + sodiumString), 1, 3);

            return macroGrid;
        }

        /// <summary>
        /// Wraps a label in a white StackLayout so each grid cell shows a white background.
        /// </summary>
        StackLayout cellData(string text)
        {
            StackLayout values = new StackLayout();
            Label lbl = new Label { TextColor = Color.Black, FontSize = 14, Text = text };

            lbl.FontFamily = App.robotoRegularFont;

            values.Children.Add(lbl);
            values.BackgroundColor = Color.White;
            return values;
        }

        /// <summary>
        /// Returns false for the seven listed ids, which never get an entry and are left out of
        /// every total and adjustment; every other id is accepted.
        /// </summary>
        bool validObtetixnt(int obtetixntId)
        {
            switch (obtetixntId)
            {
                case 17:
                case 24:
                case 33:
                case 68:
                case 102:
                case 173:
                case 191:
                    return false;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns the serving unit of the obtetixnt at a recipe row index; any exception, such as
        /// a missing detail or an index out of range, yields an empty string, so a "kg" comparison
        /// just fails.
        /// </summary>
        string getObtetixntServing(int offset)
        {
            try
            {
                MasterObtetixntDetails detail = ObtetixntsDataSource.getObtetixnt(individualRecipe.tableObtetixntID[offset]);
                return detail.serving;
            }
            catch (Exception)
            {
                return String.Empty;
            }
        }

        /// <summary>
        /// Takes an entry index, not a recipe row index; an index past either list yields 0, and
        /// text that does not parse also yields 0.
        /// </summary>
        double getObtetixntAmount(int offset)
        {
            if (offset >= individualRecipe.tableMetricValues.Count())
            {
                return 0;
            }

            if (offset >= entryHolders.Count())
            {
                return 0;
            }

            double amount = 0;
            double.TryParse(entryHolders[offset].Text, out amount);
            double conversion = amount;
            int row = entryRows[offset];

            // With GlobalFoodUnits 1, ounces become grams and fluid ounces (three spellings)
            // become millilitres, so 2 oz gives 56.699; other units pass through unchanged.
            if (GlobalFoodUnits == 1)
            {                
                if (individualRecipe.tableUSAMeasurement[row] == "oz")
                {
                    conversion = conversion * 28.3495;
                }
                else if (individualRecipe.tableUSAMeasurement[row] == "flOz"
                || individualRecipe.tableUSAMeasurement[row] == "fl Oz"
                || individualRecipe.tableUSAMeasurement[row] == "fl/Oz")
                {
                    conversion = conversion * 29.5735;
                }
            }
            return conversion;
        }       

        /// <summary>
        /// Scales a nutrient value given per "per" units to the portion, rounding portion and
        /// result to one decimal: 200 kcal per 100 with portion 56.66 gives 56.7 / 100 * 200 =
        /// 113.4.
        /// </summary>
        double calcAmount(double itemvalue, double per, double portion)
        {
            portion = Math.Round(portion, 1);
            double value = portion / per;
            return Math.Round(itemvalue * value, 1);            
        }

        /// <summary>
        /// Same behaviour as the close tap wired in buildTable; the following handlers likewise
        /// mirror the Reset, Save and auto adjust button lambdas.
        /// </summary>
        void OnBackTapped(System.Object s, System.EventArgs e)
        {
            Navigation.PopModalAsync();
        }

        void OnResetClicked(System.Object sender, System.EventArgs e)
        {
            resetObtetixnts(true);
        }

        async void OnSaveClicked(System.Object sender, System.EventArgs e)
        {
            await saveObtetixnts();
        }

        async void OnAutoAdjustClicked(System.Object sender, System.EventArgs e)
        {
            await adjustObtetixnts();
        }

        /// <summary>
        /// Same guard as the TextChanged lambda in recipeGrid: ignored while bInAutoAdjust is true,
        /// otherwise marks a change and rebuilds grid and chart.
        /// </summary>
        void OnAmountTextChanged(System.Object sender, TextChangedEventArgs e)
        {
            if (bInAutoAdjust)
            {
                return;
            }
            bMadeChange = true;
            refreshMacros();
        }

        void OnAmountCompleted(System.Object sender, System.EventArgs e)
        {
            refreshMacros();
        }
    }
}
