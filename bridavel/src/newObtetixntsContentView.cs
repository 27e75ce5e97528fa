/*
 * Builds the recipe detail panel: a scalable list of ingredient amounts with tick boxes,
 * per-serving nutrition totals, a macro donut chart, and buttons that add ticked items to the
 * shopping list, open the recipe editors or write nutrition to the platform health store. The
 * constructor calls obtetixnts(), which builds every control and wires the button lambdas;
 * recipeGrid() creates the tick boxes that macros() and addItemsToShoppingList() read back by
 * position. Serving, unit, tick-box and editor changes all end in refreshObtetixnts() and
 * refreshMacros(). Those reload amounts through App.ParseMethods, rewrite the amount labels, and
 * replace the macro grid and chart in secondStack. The per-portion fields that macros() fills are
 * what the health button writes out.
 */
using Acr.UserDialogs;
using FFImageLoading.Forms;
#region Usings
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Microcharts;
using Microcharts.Forms;
using Rg.Plugins.Popup.Extensions;
using SkiaSharp;
using bridavel.Extras;
using Xamarin.Essentials;
using Xamarin.Forms;
using CookSettings = bridavel.Extras.CookSettings;
using DLToolkit.Forms.Controls;

#endregion

namespace bridavel
{
    /// <summary>
    /// A recipe view whose state lives partly in App.ParseMethods (servings, units, free-trial
    /// recipe ids) and partly in CookSettings (tick-box states), so rebuilding the view restores
    /// what the user last chose.
    /// </summary>
    public class newObtetixntsContentView : ContentView
    {
        #region Constructor

        /// <summary>
        /// Stays null when adverts are off; obtetixnts() adds it to the layout only when it is not
        /// null.
        /// </summary>
        AdMobRectangleView advertView;

        /// <summary>
        /// Holds one CheckBox per ingredient row whose ID passes validObtetixnt, in table order.
        /// macros() and addItemsToShoppingList() rely on this order, walking a separate counter
        /// over the list as they scan the full ingredient table.
        /// </summary>
        readonly List<CheckBox> allCheckBox;
        /// <summary>
        /// Set from App.ParseMethods.IsObtetixntsEdited by refreshObtetixnts() and copied into the
        /// visibility of the "edited amounts" label.
        /// </summary>
        bool bShowObtetixntsEdited;
        /// <summary>
        /// This field and the seven below are running totals for all ticked ingredients with a
        /// positive metric value. macros() zeroes and refills them, and the health button writes
        /// whatever they last held.
        /// </summary>
        double caloriesPerPortion;
        double proteinPerPortion;
        double carbsPerPortion;
        double sugarPerPortion;
        double fatPerPortion;
        double satFatPerPortion;
        double fiberPerPortion;
        double sodiumPerPortion;
        Button fitButton;
        /// <summary>
        /// Holds 0 for metric/imperial and 1 for U.S. It picks the measurement column and the value
        /// set requested from GetRecipeObtetixnts, and the switch-units handlers toggle it together
        /// with the stored global setting.
        /// </summary>
        int GlobalFoodUnits;
        readonly recipeItem individualRecipe;
        /// <summary>
        /// Holds one label per ingredient row, indexed like the recipe tables. refreshObtetixnts()
        /// writes to it by row index, so it must be filled by recipeGrid() before any refresh.
        /// </summary>
        readonly List<ExtendedLabel> obtetixntAmountLabels;
        Label obtetixntsLabel;
        Grid macroGrid;
        StackLayout overAllStack;
        StackLayout firstStack;
        StackLayout secondStack;
        Label numServingsLabel;
        /// <summary>
        /// Maps an ingredient ID to its per-serving amount in the current units. It is reloaded by
        /// refreshObtetixnts() and macros(); a missing key is handled by refetching with the last
        /// argument set to true.
        /// </summary>
        Dictionary<int, double> recipeObtetixnts;
        ExtendedIconButton shoppingButton;
        Label TypeOfMacrosLabel;
        Label obtetixntsEdited;
        Label unitTypeLabel;
        StackLayout chartHeaderText;
        ChartView chartView;
        /// <summary>
        /// The order matters here. The advert and unit setting must exist before obtetixnts() reads
        /// them, and fitButton is only created inside obtetixnts(), so it can be added to the
        /// layout only after that call.
        /// </summary>
        public newObtetixntsContentView(recipeItem passedRecipe)
        {
            individualRecipe = passedRecipe;
            obtetixntAmountLabels = new List<ExtendedLabel>();
            allCheckBox = new List<CheckBox>();
            makeAdvert();
            obtetixntAmountLabels.Clear();
            // Read once here, and later changed only by the switch-units handlers, so the first
            // layout uses the stored unit preference.
            GlobalFoodUnits = App.ParseMethods.getGlobalFoodUnits();
            var overallMargin = new Thickness(5, 10, 5, 10);
            var overallLayout = new MR.Gestures.StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = overallMargin
            };
            // Builds the full tree and, as a side effect, assigns every control field used by the
            // refresh methods.
            overallLayout.Children.Add(obtetixnts());
            overallLayout.Children.Add(fitButton);


            Content = overallLayout;
        }

        /// <summary>
        /// Decides once per view whether a 250-high advert block sits at the top. The result is
        /// read by obtetixnts() and not rechecked.
        /// </summary>
        void makeAdvert()
        {
            if(App.ParseMethods.showAdverts())
            {
                advertView = new AdMobRectangleView
                {
                    HeightRequest = 250
                };
                advertView.Padding = new Thickness(0, 5, 0, 5);
            }
            else
            {
                advertView = null;
            }
        }

        /// <summary>
        /// Rewrites every amount label for the current servings and units. For each table row it
        /// takes the per-serving amount from recipeObtetixnts, multiplies it by the stored servings
        /// and appends the unit-specific measurement text. For example, 0.4 per serving at 2.5
        /// servings prints "1 " followed by the measurement.
        /// </summary>
        void refreshObtetixnts()
        {
            var numServings = App.ParseMethods.numServingsForRecipe(this.individualRecipe.id,this.individualRecipe.numServings);
            this.recipeObtetixnts = App.ParseMethods.GetRecipeObtetixnts(this.individualRecipe.id, GlobalFoodUnits, this.individualRecipe.tableObtetixntID,this.individualRecipe.tableMetricValues,this.individualRecipe.tableUSAValues,false);
            bShowObtetixntsEdited = App.ParseMethods.IsObtetixntsEdited(this.individualRecipe.id,GlobalFoodUnits);
            // Walks the same index range as recipeGrid(), so obtetixntAmountLabels must hold at
            // least as many entries as there are ingredient names.
            for(int a = 0; a < this.individualRecipe.tableObtetixntNames.Count(); ++a)
            {
                string strText;
                // Rows with no positive metric value get an empty label, whichever unit system is
                // selected.
                if(this.individualRecipe.tableMetricValues[a] > 0)
                {
                    double amount;
                    // If the ID is missing from the cached dictionary, the KeyNotFoundException is
                    // caught and the amount comes from a fresh GetRecipeObtetixnts call with the
                    // final flag set to true.
                    try
                    {
                        amount = this.recipeObtetixnts[individualRecipe.tableObtetixntID[a]];
                    }
                    catch(Exception e)
                    {
                        amount = App.ParseMethods.GetRecipeObtetixnts(individualRecipe.id,GlobalFoodUnits,this.individualRecipe.tableObtetixntID,this.individualRecipe.tableMetricValues,this.individualRecipe.tableUSAValues,true)[individualRecipe.tableObtetixntID[a]];
                    }
                    string measurement;
                    // Unit 0 takes the metric measurement column; any other value takes the U.S.
                    // column.
                    if (GlobalFoodUnits == 0)
                    {
                        measurement = individualRecipe.tableMetricMeasurement[a];
                    }
                    else
                    {
                        measurement = individualRecipe.tableUSAMeasurement[a];
                    }
                    // Dictionary values are per serving, so the total shown scales with the user's
                    // serving count; 1.5 servings of 120 gives 180.
                    amount = amount * numServings;
                    strText = String.Format("{0:0.#} ", amount) + measurement;
                }
                else
                {
                    strText = "";
                }
                this.obtetixntAmountLabels[a].Text = strText;
            }
            obtetixntsEdited.IsVisible = bShowObtetixntsEdited;
        }

        /// <summary>
        /// Rebuilds both nutrition parts: the old grid is removed and a freshly computed one
        /// appended. The old header and chart are then removed, and macroChart() appends a new
        /// header itself before its chart is added after it.
        /// </summary>
        void refreshMacros()
        {
            this.secondStack.Children.Remove(this.macroGrid);
            this.secondStack.Children.Add(macros());

            this.secondStack.Children.Remove(this.chartHeaderText);
            this.secondStack.Children.Remove(this.chartView);
            this.secondStack.Children.Add(macroChart());
        }
        /// <summary>
        /// Creates all controls, wires the button handlers and returns the root stack.
        /// shoppingButton and obtetixntsEdited must exist before recipeGrid() runs, since it writes
        /// to both. recipeGrid() must also run before macros(), because macros() reads the tick
        /// boxes it creates.
        /// </summary>
        StackLayout obtetixnts()
        {
            this.overAllStack = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(0)
            };
            this.firstStack = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(3)
            };
            this.secondStack = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(3)
            };
            ImageButton minusButton = new ImageButton
            {
                BackgroundColor = Color.FromHex("E0E0E0"),
                HeightRequest = 25,
                WidthRequest = 25,
                Padding = new Thickness(5),
                Source = new FontImageSource
                {
                    FontFamily = App.fontawesomeSolid,
                    Glyph = FontAwesomeProCollections.GetIcon("fas-minus"),
                    Color = Color.Black
                }
            };
            // Lowers the stored servings by 0.5 but never below 0.5, so 1 becomes 0.5 and 0.5
            // stays 0.5. It then updates the labels and reruns both refreshes.
            minusButton.Clicked += (sender, e) =>
            {
                App.ParseMethods.LogEvent("ViewRecipeDecreaseServings");
                var numServings = App.ParseMethods.numServingsForRecipe(this.individualRecipe.id,this.individualRecipe.numServings);
                numServings = numServings - 0.5;
                if (numServings < 0.5)
                {
                    numServings = 0.5;
                }

                App.ParseMethods.storeNumServings(this.individualRecipe.id, numServings);
                this.numServingsLabel.Text = "Serves " + numServings;
                string servingText = " serving";
                // Only counts above 1 take the plural, so 1 shows "1 serving" and 1.5 shows "1.5
                // servings".
                if (numServings > 1)
                {
                    servingText = " servings";
                }
                this.obtetixntsLabel.Text = "Obtetixnts for " + numServings + servingText + "\n";
                this.refreshObtetixnts();
                this.refreshMacros();
            };

            ImageButton plusButton = new ImageButton
            {
                BackgroundColor = Color.FromHex("E0E0E0"),
                HeightRequest = 25,
                WidthRequest = 25,
                Padding = new Thickness(5),
                Source = new FontImageSource
                {
                    FontFamily = App.fontawesomeSolid,
                    Glyph = FontAwesomeProCollections.GetIcon("fas-plus"),
                    Color = Color.Black
                }
            };
            // Raises the stored servings by 0.5 with no upper limit, then refreshes labels,
            // amounts and macros the same way the minus button does.
            plusButton.Clicked += (sender, e) =>
            {
                App.ParseMethods.LogEvent("ViewRecipeIncreaseServings");
                var numServings = App.ParseMethods.numServingsForRecipe(this.individualRecipe.id,this.individualRecipe.numServings);
                numServings = numServings + 0.5;

                App.ParseMethods.storeNumServings(this.individualRecipe.id, numServings);
                this.numServingsLabel.Text = "Serves " + numServings;
                string servingText = " serving";
                if (numServings > 1)
                {
                    servingText = " servings";
                }
                this.obtetixntsLabel.Text = "Obtetixnts for " + numServings + servingText + "\n";
                this.refreshObtetixnts();
                this.refreshMacros();
            };

            Button unitsButton = new Button
            {
                BackgroundColor = Color.FromHex("E0E0E0"),
                TextColor = Color.Black,
                FontSize = 14,
                Text = " Switch Units ",
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            // Flips between 0 and 1 based on the stored global setting, not the field. It updates
            // the label, field and stored value before refreshing, because both refreshes read
            // GlobalFoodUnits.
            unitsButton.Clicked += (sender, e) =>
            {
                App.ParseMethods.LogEvent("ViewRecipeSwitchUnits");
                var units = App.ParseMethods.getGlobalFoodUnits();
                if (units == 0)
                {
                    units = 1;
                }
                else
                {
                    units = 0;
                }
                if (units == 0)
                {
                    unitTypeLabel.Text = "Units: Metric/Imperial";
                }
                else
                {
                    unitTypeLabel.Text = "Units: U.S.";
                }

                this.GlobalFoodUnits = units;
                App.ParseMethods.setGlobalFoodUnits(units);
                this.refreshObtetixnts();
                this.refreshMacros();
            };

            StackLayout controlLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical
            };

            StackLayout controlLayoutLeft = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
            };
            controlLayoutLeft.Children.Add(minusButton);
            controlLayoutLeft.Children.Add(plusButton);
            controlLayoutLeft.Children.Add(unitsButton);


            StackLayout controlLayoutRight = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
            };
            // Serving count comes from App.ParseMethods, falling back to the recipe's own
            // numServings value it is passed, and seeds both header labels.
            double numServings = App.ParseMethods.numServingsForRecipe(this.individualRecipe.id,this.individualRecipe.numServings);
            this.numServingsLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.Black,
                Text = "Serves " + numServings
            };
            numServingsLabel.FontFamily = App.robotoLightFont;
            this.unitTypeLabel = new Label
            {
                FontSize = 12,
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            unitTypeLabel.FontFamily = App.robotoLightFont;
            if (GlobalFoodUnits == 0)
            {
                unitTypeLabel.Text = "Units: Metric/Imperial";
            }
            else
            {
                unitTypeLabel.Text = "Units: U.S.";
            }
            controlLayoutRight.Children.Add(numServingsLabel);
            controlLayoutRight.Children.Add(unitTypeLabel);


            controlLayout.Children.Add(controlLayoutLeft);
            controlLayout.Children.Add(controlLayoutRight);




            string servingText = " serving";
            if (numServings > 1)
            {
                servingText = " servings";
            }
            this.obtetixntsLabel = new Label
            {
                FontSize = 22,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Obtetixnts for " + numServings + servingText
            };
            obtetixntsLabel.FontFamily = App.robotoBoldFont;
            // Starts hidden; the refreshObtetixnts() call inside recipeGrid() sets the real
            // visibility.
            bShowObtetixntsEdited = false;
            this.obtetixntsEdited = new Label
            {
                FontSize = 12,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "(Showing your edited amounts)\n"
            };
            obtetixntsEdited.FontFamily = App.robotoLightFont;
            obtetixntsEdited.IsVisible = bShowObtetixntsEdited;

            Label subHeader = new Label
            {
                FontSize = 22,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Nutrition"
            };
            subHeader.FontFamily = App.robotoBoldFont;

            Label subText = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Approx. macros per serving\n"
            };
            subText.FontFamily = App.robotoLightFont;

            this.TypeOfMacrosLabel = new Label
            {
                FontSize = 14,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "TEMP TEXT"
            };
            TypeOfMacrosLabel.FontFamily = App.robotoLightFont;
            // Replaces the placeholder text before the label is shown; macros() calls this again
            // on every rebuild.
            this.updateMacroTypeLabel();
            ExtendedIconButton editButton = new ExtendedIconButton
            {
                TextColor = Color.White,
                FontSize = 16,
                ExtraText = "  Edit Obtetixnt Amounts",
                WidthRequest = 300,
                ExtraIcon = "fas-pencil-alt",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromHex("039BE5")
            };
            // Anonymous users get the login prompt. Users without a subscription may continue only
            // on the one recipe stored as their free edit trial; anyone else gets the upsell
            // dialog.
            editButton.Clicked += (sender, e) =>
            {
                if(App.ParseMethods.IsUserAnon())
                {
                    DisplayAnonUser();
                    return;
                }
                else if(!App.ParseMethods.doesUserHaveSubscription())
                {
                    if(App.ParseMethods.getFreeEditRecipe() == this.individualRecipe.id)
                    {
                        // This is fine, do nothing
                    }
                    else
                    {
                        App.ParseMethods.LogEvent("ViewRecipeRefuseEdit");
                        DisplayNoEditObtetixnts();
                        return;
                    }
                }
                // The editor page is created and pushed on the main thread. Its CallbackEvent is
                // hooked to AdjustRecipe_CallbackEvent, so amounts and macros are rebuilt when it
                // reports back.
                MainThread.BeginInvokeOnMainThread(async () => {
                    var editRecipe = await AdjustRecipeCode.Create(this.individualRecipe.id,false);
                    editRecipe.CallbackEvent += AdjustRecipe_CallbackEvent;  
                    await Navigation.PushModalAsync(editRecipe);
                });

            };

            ExtendedIconButton autoAdjustButton = new ExtendedIconButton
            {
                TextColor = Color.White,
                FontSize = 16,
                ExtraText = "  Auto Adjust Recipe",
                WidthRequest = 300,
                ExtraIcon = "fas-sliders-h",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromHex("00701a")
            };

            Label autoAdjustText = new Label
            {
                FontSize = 12,
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Italic,
                VerticalTextAlignment = TextAlignment.Center,
                Text = "Automatically adjust a recipes obtetixnts to a given calorie amount."
            };
            autoAdjustText.FontFamily = App.robotoLightFont;
            // Uses the same gate as the edit button, including the same free-edit recipe id, and
            // differs only in passing true to AdjustRecipeCode.Create and in the event name logged
            // on refusal.
            autoAdjustButton.Clicked += (sender, e) =>
            {
                if(App.ParseMethods.IsUserAnon())
                {
                    DisplayAnonUser();
                    return;
                }
                else if(!App.ParseMethods.doesUserHaveSubscription())
                {
                    if(App.ParseMethods.getFreeEditRecipe() == this.individualRecipe.id)
                    {
                        // This is fine, do nothing
                    }
                    else
                    {
                        App.ParseMethods.LogEvent("AdjustRecipeRefuseEdit");
                        DisplayNoEditObtetixnts();
                        return;
                    }
                }
                MainThread.BeginInvokeOnMainThread(async () => {
                    var editRecipe = await AdjustRecipeCode.Create(this.individualRecipe.id,true);
                    editRecipe.CallbackEvent += AdjustRecipe_CallbackEvent;  
                    await Navigation.PushModalAsync(editRecipe);
                });
            };

            // The "99" text is replaced by recipeGrid() with the real ticked count before the view
            // appears, and UpdateShoppingLabel() keeps it current afterwards.
            shoppingButton = new ExtendedIconButton
            {
                Margin = new Thickness(0,10,0,0),
                TextColor = Color.White,
                FontSize = 16,
                WidthRequest = 300,
                ExtraText = " Add 99 Items To Shopping",
                ExtraIcon = "fas-plus-square",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromHex("EF6C00")
            };
            // Gated like editing, but against the separate free shopping-list recipe id; allowed
            // users go straight to addItemsToShoppingList().
            shoppingButton.Clicked += (sender, e) =>
            {
                if(App.ParseMethods.IsUserAnon())
                {
                    DisplayAnonUser();
                    return;
                }
                else if(!App.ParseMethods.doesUserHaveSubscription())
                {
                    if(App.ParseMethods.getFreeShoppingList() == this.individualRecipe.id)
                    {
                        // This is fine, do nothing
                    }
                    else
                    {
                        App.ParseMethods.LogEvent("ViewRecipeRefuseShoppingList");
                        DisplayNoShopping();
                        return;
                    }
                }
                addItemsToShoppingList();
            };

            string addToAppText = "";
            // Only iOS and Android get a service name; on any other platform the button reads "Add
            // To" with nothing after it.
            switch (Device.RuntimePlatform)
            {
                case Device.iOS:
                    addToAppText = "Apple Health";
                    break;

                case Device.Android:
                    addToAppText = "Google Fit";
                    break;
            }
            this.fitButton = new ExtendedIconButton
            {
                ExtraText = "   Add To " + addToAppText,
                TextColor = Color.White,
                FontSize = 16,
                BackgroundColor = Color.FromHex("E65100"),
                ExtraIcon = "fas-heart"
            };




            // Sends the per-portion totals last computed by macros(). When the health permission
            // check fails, a platform-specific "not available" alert is shown instead.
            fitButton.Clicked += (sender, e) =>
            {
                App.ParseMethods.LogEvent("ViewRecipeAddToKit");
                if(App.HealthMethods.HaveHealthPermission())
                {
                    App.HealthMethods.WriteData(this.individualRecipe.title, caloriesPerPortion, proteinPerPortion, carbsPerPortion, sugarPerPortion, fatPerPortion, satFatPerPortion, fiberPerPortion, sodiumPerPortion,false);
                }
                else
                {
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        Alert("Sorry", "Sorry your device does not have HealthKit available", "OK");
                    }
                    else
                    {
                        Alert("Sorry", "Sorry your device does not have Google Fit available", "OK");
                    }
                }
            };
            // The advert is added to overAllStack first, so it sits above both frames.
            if(this.advertView != null)
            {
                this.overAllStack.Children.Add(this.advertView);
            }
            this.firstStack.Children.Add(this.obtetixntsLabel);
            this.firstStack.Children.Add(controlLayout);
            this.firstStack.Children.Add(this.obtetixntsEdited);
            // Here the ingredient rows and tick boxes are built, filling allCheckBox and
            // obtetixntAmountLabels; everything added to secondStack below depends on them.
            this.firstStack.Children.Add(recipeGrid());
            this.firstStack.Children.Add(this.shoppingButton);
            this.firstStack.Children.Add(editButton);
            this.firstStack.Children.Add(autoAdjustButton);
            this.firstStack.Children.Add(autoAdjustText);
            MaterialFrame firstFrame = new MaterialFrame
            {
                Content = this.firstStack,
                BorderColor = Color.Silver,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };
            // After the static headings, the grid and chart appended here are replaced at once by
            // refreshMacros(), leaving one fresh grid, header and chart at the end of the stack.
            secondStack.Children.Add(subHeader);
            secondStack.Children.Add(subText);
            secondStack.Children.Add(TypeOfMacrosLabel);
            secondStack.Children.Add(macros());
            secondStack.Children.Add(macroChart());
            this.refreshMacros();

            MaterialFrame secondFrame = new MaterialFrame
            {
                Content = this.secondStack,
                BorderColor = Color.Silver,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center
            };


            this.overAllStack.Children.Add(firstFrame);
            this.overAllStack.Children.Add(secondFrame);
            return overAllStack;
        }

        /// <summary>
        /// Runs when an editor page raises its callback. The dictionary and both displays are
        /// reloaded, so edited amounts show without rebuilding the view.
        /// </summary>
        void AdjustRecipe_CallbackEvent(object sender, object e)
        {
            this.refreshObtetixnts();
            this.refreshMacros();
        }
        /// <summary>
        /// Stores the header in chartHeaderText so refreshMacros() can remove exactly this instance
        /// before a rebuild.
        /// </summary>
        StackLayout chartHeader()
        {
            this.chartHeaderText = new StackLayout();
            var header = new ExtendedLabel
            {
                Text = "Breakdown of calories per serving",
                TextColor = Color.Black,
                FontSize = 14,
                FontAttributes = FontAttributes.Bold,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 15, 0, 2)
            };
            header.FontFamily = App.robotoLightFont;
            this.chartHeaderText.Children.Add(header);
            return this.chartHeaderText;
        }
        /// <summary>
        /// The listed IDs get a bullet icon instead of a tick box. They are never added to the
        /// shopping list and are always counted in macros (when their metric value is positive);
        /// every other ID is tickable.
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
            }
            return true;
        }
        /// <summary>
        /// Adds each ticked, tickable ingredient to the shopping list, scaled by the current
        /// servings. When an entry for the same recipe and ingredient already exists, its amount is
        /// added to in the same units or replaced if the units differ.
        /// </summary>
        void addItemsToShoppingList()
        {
            var numServings = App.ParseMethods.numServingsForRecipe(this.individualRecipe.id,this.individualRecipe.numServings);
            var items = 0;
            // Nothing is saved when no box is ticked; the user only gets an alert.
            foreach(var cb in this.allCheckBox)
            {
                if(cb.Checked == true)
                {
                    items++;
                }
            }
            if(items == 0)
            {
                Alert("Sorry", "You do not have any items selected", "OK");
                return;
            }
            // This counter advances only for IDs that pass validObtetixnt, matching the order in
            // which recipeGrid() added boxes to allCheckBox.
            var index = 0;
            for(int a = 0; a < this.individualRecipe.tableObtetixntNames.Count(); ++a)
            {
                double amount;
                string name;
                string measurementType = this.individualRecipe.tableMetricMeasurement[a];
                // Unit 1 uses the U.S. measurement text; any other value keeps the metric one.
                if(GlobalFoodUnits == 1)
                {
                    measurementType = this.individualRecipe.tableUSAMeasurement[a];
                }
                var obtetixntId = this.individualRecipe.tableObtetixntID[a];
                if(this.validObtetixnt(obtetixntId))
                {
                    var bChecked = this.allCheckBox[index].Checked;
                    index++;
                    var obtetixnt = ObtetixntsDataSource.getObtetixnt(obtetixntId);
                    if(obtetixnt != null)
                    {
                        // Unknown IDs are still saved, but with amount 0 and the name "N/A", so
                        // their Name ends up as just "N/A".
                        amount = this.getObtetixntAmountForShopping(a);
                        name = obtetixnt.name;
                    }
                    else
                    {
                        amount = 0;
                        name = "N/A";
                    }
                    // Scales the per-serving amount to the whole batch; 50 per serving at 3
                    // servings stores 150.
                    amount = amount * numServings;
                    if(bChecked == true)
                    {
                        TodoItem item;
                        // An exception from the lookup is treated like no match, so a new entry is
                        // created.
                        try
                        {
                            item = TodoItemManager.DefaultManager.getShoppingId(this.individualRecipe.id,obtetixntId);
                        }
                        catch(Exception e)
                        {
                            item = null;
                        }
                        if(item == null)
                        {
                            item = new TodoItem
                            {
                                todoListId = 0,
                                recipeId = this.individualRecipe.id,
                                obtetixntId = obtetixntId,
                                obtetixntAmount = amount,
                                obtetixntMeasurementTypeId = GlobalFoodUnits,
                                obtetixntName = name
                            };
                        }
                        else
                        {
                            // Same unit system: amounts add, so 150 plus an existing 100 gives
                            // 250. A different system cannot be summed, so the new amount and unit
                            // id replace the old ones.
                            if (item.obtetixntMeasurementTypeId == GlobalFoodUnits)
                            {
                                item.obtetixntAmount = item.obtetixntAmount + amount;
                            }
                            else
                            {
                                item.obtetixntAmount = amount;
                                item.obtetixntMeasurementTypeId = GlobalFoodUnits;
                            }
                        }
                        // Non-positive amounts drop the number, and the entry is named only by the
                        // ingredient.
                        if (item.obtetixntAmount > 0)
                        {
                            item.Name = String.Format("{0:0.#} ", item.obtetixntAmount) + measurementType + " " + name;;
                        }
                        else
                        {
                            item.Name = name;
                        }
                        item.ServingType = measurementType;
                        // The save call is not awaited, so the success toast below appears without
                        // waiting for the saves to finish.
                        TodoItemManager.DefaultManager.SaveTaskAsync(item);
                    }
                }
            }
            App.ParseMethods.LogEvent("ViewRecipeAddToShoppingList");
            DependencyService.Get<IMessage>().ShortAlert("Added To Shopping List");
        }

        /// <summary>
        /// Picks wording by whether the user has edited amounts for this recipe in the current unit
        /// system; it must run after TypeOfMacrosLabel exists.
        /// </summary>
        void updateMacroTypeLabel()
        {
            if(App.ParseMethods.IsObtetixntsEdited(this.individualRecipe.id,GlobalFoodUnits))
            {
                this.TypeOfMacrosLabel.Text = "Macros are based on your edited obtetixnt amounts and currently selected items.";
            }
            else
            {
                this.TypeOfMacrosLabel.Text = "Macros based on given obtetixnt amounts and currently selected items.";
            }
        }

        /// <summary>
        /// Creates a tick box whose state persists per recipe and row under the key
        /// "obtetixnts-&lt;recipe id&gt;-&lt;row index&gt;". New rows default to ticked. The box is
        /// registered in allCheckBox in creation order.
        /// </summary>
        CheckBox makeCheckBox(int offset)
        {            
            var keyString = "obtetixnts-" + this.individualRecipe.id + "-" + offset;
            bool isChecked = CookSettings.AppSettings.GetValueOrDefault(keyString, true);
            var retval = new CheckBox
            {
                WidthRequest = 35,
                Margin = new Thickness(2, 2, 2, 2),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 35,
                Checked = isChecked
            };
            allCheckBox.Add(retval);

            //create and register event handler for a checkbox
            retval.PropertyChanged += (sender, e) =>
            {
                // Only changes to the Checked property are saved. Each toggle updates the shopping
                // button count and rebuilds the macros, because unticked items drop out of the
                // totals.
                if (e.PropertyName.Equals("Checked"))
                {
                    var cb = sender as CheckBox;
                    CookSettings.AppSettings.AddOrUpdateValue(keyString, cb.Checked);
                    this.UpdateShoppingLabel();
                }
            };
            return retval;
        }

        /// <summary>
        /// Counts ticked boxes for the button text, e.g. three of five ticked gives "Add 3 Items To
        /// Shopping". It then rebuilds the nutrition section to match the selection.
        /// </summary>
        void UpdateShoppingLabel()
        {
            //including count of selected items in the label of the shopping button.
            var itemCount = 0;
            foreach (var cb in this.allCheckBox)
            {
                if (cb.Checked == true)
                {
                    itemCount++;
                }
            }
            this.shoppingButton.ExtraText = " Add " + itemCount + " Items To Shopping";
            this.refreshMacros();
        }

        /// <summary>
        /// Builds one three-column row per ingredient with a tick box or bullet, an amount and a
        /// name, and fills obtetixntAmountLabels and allCheckBox along the way. Its own amount text
        /// is always metric; the refreshObtetixnts() call at the end rewrites it for the current
        /// units.
        /// </summary>
        StackLayout recipeGrid()
        {
            var numServings = App.ParseMethods.numServingsForRecipe(this.individualRecipe.id,this.individualRecipe.numServings);
            var count = 0;
            StackLayout retval = new StackLayout()
            {
                Orientation = StackOrientation.Vertical
            };
            for(int index = 0; index < this.individualRecipe.tableObtetixntNames.Count(); ++index)
            {
                Grid aGrid = new Grid()
                {
                    RowSpacing = 1,
                    ColumnSpacing = 1
                };
                aGrid.RowDefinitions.Add(new RowDefinition()
                {
                    Height = new GridLength(1, GridUnitType.Auto)
                });
                // Star widths 15, 20 and 65 give the marker, amount and name columns 15%, 20% and
                // 65% of the row.
                aGrid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(15, GridUnitType.Star)
                });
                aGrid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(20, GridUnitType.Star)
                });
                aGrid.ColumnDefinitions.Add(new ColumnDefinition()
                {
                    Width = new GridLength(65, GridUnitType.Star)
                });
                var showCheckBox = false;
                var imageView = new Image
                {
                    HeightRequest = 15,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    Margin = new Thickness(0, 0, 10, 0),
                    Source = new FontImageSource
                    {
                        FontFamily = App.fontawesomeSolid,
                        Glyph = FontAwesomeProCollections.GetIcon("fas-circle"),
                        Color = Color.Black
                    }
                };
                
                var obtetixntId = this.individualRecipe.tableObtetixntID[index];
                // Only tickable IDs get a box, so allCheckBox can be shorter than the ingredient
                // table.
                if(this.validObtetixnt(obtetixntId))
                {
                    showCheckBox = true;
                    count++;
                }
                string amountMeasure;
                if(this.individualRecipe.tableMetricValues[index] > 0)
                {
                    amountMeasure = String.Format("{0:0.#} ", this.individualRecipe.tableMetricValues[index] * numServings) + this.individualRecipe.tableMetricMeasurement[index];
                }
                else
                {
                    amountMeasure = "";
                }
                var ingredAmount = new ExtendedLabel
                {
                    Text = amountMeasure,
                    TextColor = Color.Black,
                    FontSize = 18,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(2, 2, 2, 2)
                };
                ingredAmount.FontFamily = App.robotoLightFont;
                obtetixntAmountLabels.Add(ingredAmount);
                var ingredName = new ExtendedLabel
                {
                    Text = this.individualRecipe.tableObtetixntNames[index],
                    TextColor = Color.Black,
                    FontSize = 18,
                    VerticalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(2, 2, 2, 2)
                };
                ingredName.FontFamily = App.robotoLightFont;
                // The tick box is keyed by table index, not by its position in allCheckBox, so
                // stored states stay tied to the row.
                if(showCheckBox)
                {
                    aGrid.Children.Add(this.makeCheckBox(index), 0, 0);
                }
                else
                {
                    aGrid.Children.Add(imageView, 0, 0);
                    
                }
                
                aGrid.Children.Add(ingredAmount, 1, 0);
                aGrid.Children.Add(ingredName, 2, 0);
                Grid.SetColumnSpan(ingredName, 3);

                retval.Children.Add(aGrid);
            }
            // Recounts from the restored box states so the button shows the real number before any
            // toggle.
            count = this.allCheckBox.Count(cb => cb.Checked);
            this.shoppingButton.ExtraText = " Add " + count + " Items To Shopping";
            // Must come after the loop, because it writes to obtetixntAmountLabels by row index.
            this.refreshObtetixnts();
            return (retval);
        }

        /// <summary>
        /// Scales a nutrient given per `per` units to a portion, rounding the portion and the
        /// result to one decimal. For example, 52 kcal per 100 with a portion of 150.04 gives
        /// 150.0/100 = 1.5 and returns 78.0. A per of 0 gives Infinity or NaN under double division
        /// instead of an exception.
        /// </summary>
        double calcAmount(double itemvalue, double per, double portion)
        {
            portion = Math.Round(portion, 1);
            var amount = portion / per;
            return Math.Round(itemvalue * amount, 1);
        }

        /// <summary>
        /// Returns the per-serving amount in the currently selected units without conversion, or 0
        /// for an index past the metric table. Missing keys fall back to a refetch with the final
        /// flag set to true.
        /// </summary>
        double getObtetixntAmountForShopping(int offset)
        {
            if(offset >= this.individualRecipe.tableMetricValues.Count())
            {
                return 0;
            }
            try
            {
                return this.recipeObtetixnts[individualRecipe.tableObtetixntID[offset]];
            }
            catch(Exception e)
            {
                return App.ParseMethods.GetRecipeObtetixnts(this.individualRecipe.id,GlobalFoodUnits,this.individualRecipe.tableObtetixntID,this.individualRecipe.tableMetricValues,this.individualRecipe.tableUSAValues,true)[individualRecipe.tableObtetixntID[offset]];
            }
        }
        /// <summary>
        /// Like the shopping lookup, but in U.S. mode it turns ounces into grams (×28.3495) and the
        /// listed fluid-ounce spellings into millilitres (×29.5735). This puts the portion on the
        /// same scale as the metric amounts; 2 oz becomes 56.699.
        /// </summary>
        double getObtetixntAmount(int offset)
        {
            if(offset >= this.individualRecipe.tableMetricValues.Count())
            {
                return 0;
            }
            double retval;
            try
            {
                retval = this.recipeObtetixnts[individualRecipe.tableObtetixntID[offset]];
            }
            catch(Exception e)
            {
                retval = App.ParseMethods.GetRecipeObtetixnts(this.individualRecipe.id,GlobalFoodUnits,this.individualRecipe.tableObtetixntID,this.individualRecipe.tableMetricValues,this.individualRecipe.tableUSAValues,true)[individualRecipe.tableObtetixntID[offset]];
            }
            // Metric mode and U.S. measurements other than the listed spellings pass through
            // unchanged.
            if (GlobalFoodUnits == 1)
            {
                if(this.individualRecipe.tableUSAMeasurement[offset] == "oz")
                {
                    retval = retval * 28.3495;
                }
                else if((this.individualRecipe.tableUSAMeasurement[offset] == "flOz") || (this.individualRecipe.tableUSAMeasurement[offset] == "fl Oz") ||
                    (this.individualRecipe.tableUSAMeasurement[offset] == "fl/Oz"))
                {
                    retval = retval * 29.5735;
                }
            }
            return retval;
        }
        /// <summary>
        /// Builds a donut of calories from each macro using 4 kcal per gram for protein and carbs
        /// and 9 for fat. For example, 10 g protein, 20 g carbs and 5 g fat give slices of 40, 80
        /// and 45. It reads the totals left by the latest macros() call, so that call must come
        /// first.
        /// </summary>
        ChartView macroChart()
        {
            // Adds its own header to secondStack before returning the chart, so the caller's Add
            // places the chart directly below it.
            this.secondStack.Children.Add(this.chartHeader());
            var protein = (float)this.proteinPerPortion * 4;
            var carbs = (float)this.carbsPerPortion * 4;
            var fat = (float)this.fatPerPortion * 9;
            var entries = new[]
            {
                    new Microcharts.Entry(protein)
                    {
                        Label = "Protein",
                        ValueLabel="",
                        Color = SKColor.Parse("#F44336")
                    },
                    new Microcharts.Entry(carbs)
                    {
                        Label = "Carbs",
                        ValueLabel="",
                        Color = SKColor.Parse("#FFC107")
                    },
                    new Microcharts.Entry(fat)
                    {
                        Label = "Fat",
                        ValueLabel="",
                        Color = SKColor.Parse("#03A9F4")
                    }
            };
            var chart = new DonutChart() { Entries = entries, HoleRadius = 0.5f, LabelTextSize = 30 };
            this.chartView = new ChartView
            {
                Chart = chart,
                HeightRequest = 150

            };
            return this.chartView;
        }

        /// <summary>
        /// Recomputes per-serving nutrition from scratch and returns a new 2×4 grid. Each included
        /// ingredient's nutrients are scaled by calcAmount and summed, and the results are stored
        /// in the per-portion fields for the chart and health export.
        /// </summary>
        Grid macros()
        {

            // Reloads the dictionary so edits and unit changes since the last refresh are picked
            // up before any amount is read.
            this.recipeObtetixnts = App.ParseMethods.GetRecipeObtetixnts(this.individualRecipe.id, GlobalFoodUnits, this.individualRecipe.tableObtetixntID,this.individualRecipe.tableMetricValues,this.individualRecipe.tableUSAValues,false);
            this.updateMacroTypeLabel();
            this.caloriesPerPortion = 0;
            this.proteinPerPortion = 0;
            this.carbsPerPortion = 0;
            this.sugarPerPortion = 0;
            this.fatPerPortion = 0;
            this.satFatPerPortion = 0;
            this.fiberPerPortion = 0;
            this.sodiumPerPortion = 0;
            bool bChecked;
            var index = 0;
            for(int a = 0; a < this.individualRecipe.tableObtetixntID.Count(); ++a)
            {
                // Ingredients without a tick box count by default; tickable ones follow their box,
                // read in allCheckBox order.
                bChecked = true;

                MasterObtetixntDetails obtetixnt = ObtetixntsDataSource.getObtetixnt(this.individualRecipe.tableObtetixntID[a]);

                if (this.validObtetixnt(this.individualRecipe.tableObtetixntID[a]))
                {
                    bChecked = this.allCheckBox[index].Checked;
                    index++;
                }
                // A non-positive metric value excludes the row even if it is ticked.
                if(this.individualRecipe.tableMetricValues[a] <= 0)
                {
                    bChecked = false;
                }
                // Unknown IDs are skipped because no nutrient data comes back for them.
                if ((obtetixnt != null) & bChecked)
                {
                    var portion = this.getObtetixntAmount(a);

                    // Each nutrient is rounded per ingredient before summing, so totals can differ
                    // slightly from rounding the sum once.
                    this.caloriesPerPortion = this.caloriesPerPortion + this.calcAmount(obtetixnt.calories, obtetixnt.per, portion);
                    this.proteinPerPortion = this.proteinPerPortion + this.calcAmount(obtetixnt.protein, obtetixnt.per, portion);
                    this.carbsPerPortion = this.carbsPerPortion + this.calcAmount(obtetixnt.carbs, obtetixnt.per, portion);
                    this.sugarPerPortion = this.sugarPerPortion + this.calcAmount(obtetixnt.sugar, obtetixnt.per, portion);
                    this.fatPerPortion = this.fatPerPortion + this.calcAmount(obtetixnt.fat, obtetixnt.per, portion);
                    this.satFatPerPortion = this.satFatPerPortion + this.calcAmount(obtetixnt.satfat, obtetixnt.per, portion);
                    this.fiberPerPortion = this.fiberPerPortion + this.calcAmount(obtetixnt.fibre, obtetixnt.per, portion);
                    this.sodiumPerPortion = this.sodiumPerPortion + this.calcAmount(obtetixnt.sodium, obtetixnt.per, portion);
                }
            }

            this.macroGrid = new Grid()
            {
                RowSpacing = 1,
                ColumnSpacing = 1
            };
            this.macroGrid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(22, GridUnitType.Absolute)
            });
            this.macroGrid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(22, GridUnitType.Absolute)
            });
            this.macroGrid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(22, GridUnitType.Absolute)
            });
            this.macroGrid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(22, GridUnitType.Absolute)
            });
            this.macroGrid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            this.macroGrid.ColumnDefinitions.Add(new ColumnDefinition()
            {
                Width = new GridLength(1, GridUnitType.Star)
            });
            // Calories are truncated toward zero, so 245.9 shows as "245". The other values show
            // up to two decimals and end in " g".
            var calsPer = String.Format("{0} ", (int)this.caloriesPerPortion);
            var carbPer = String.Format("{0:0.##} g", this.carbsPerPortion);
            var fatPer = String.Format("{0:0.##} g", this.fatPerPortion);
            var proteinPer = String.Format("{0:0.##} g", this.proteinPerPortion);
            var sugarPer = String.Format("{0:0.##} g", this.sugarPerPortion);
            var fibrePer = String.Format("{0:0.##} g", this.fiberPerPortion);
            var satFatPer = String.Format("{0:0.##} g", this.satFatPerPortion);
            var sodiumPer = String.Format("{0:0.##} g", this.sodiumPerPortion);

            this.macroGrid.Children.Add(this.cellData("Calories " + calsPer), 0, 0);
            this.macroGrid.Children.Add(this.cellData("Protein " + proteinPer), 1, 0);
            this.macroGrid.Children.Add(this.cellData("Carbs " + carbPer), 0, 1);
            this.macroGrid.Children.Add(this.cellData("Fat " + fatPer), 1, 1);
            this.macroGrid.Children.Add(this.cellData("Sugar " + sugarPer), 0, 2);
            this.macroGrid.Children.Add(this.cellData("Sat Fat " + satFatPer), 1, 2);
            this.macroGrid.Children.Add(this.cellData("Fibre " + fibrePer), 0, 3);
            this.macroGrid.Children.Add(this.cellData("Sodium " + sodiumPer), 1, 3);
            return this.macroGrid;
        }

        /// <summary>
        /// Wraps one text line in a white stack so each macro cell has a white background inside
        /// the grid's spacing.
        /// </summary>
        StackLayout cellData(string text)
        {
            StackLayout retval = new StackLayout();
            var aLabel = new Label
            {
                TextColor = Color.Black,
                FontSize = 14,
                Text = text
            };
            aLabel.FontFamily = App.robotoRegularFont;
            retval.Children.Add(aLabel);
            retval.BackgroundColor = Color.White;
            return (retval);
        }

        /// <summary>
        /// Queues the alert on the main thread and returns at once, so callers go on before the
        /// user dismisses it.
        /// </summary>
        void Alert(string title, string message, string accept)
        {
            MainThread.BeginInvokeOnMainThread(async () => {
                await Application.Current?.MainPage?.DisplayAlert(title, message, accept);
            });
        }

        /// <summary>
        /// When no recipe has yet been chosen as the free shopping-list trial (stored id 0), it
        /// offers this recipe and saves its id on acceptance. Otherwise it offers the premium
        /// package, and on acceptance sets App.launchPremium and closes the current modal.
        /// </summary>
        void DisplayNoShopping()
        {
            MainThread.BeginInvokeOnMainThread(async () => {
                if (App.ParseMethods.getFreeShoppingList() == 0)
                {
                    var displayNow = await Application.Current?.MainPage?.DisplayAlert("Premium Feature", "The ability to add all the ticked obtetixnts to a shopping list is part of our Premium subscription package.\n\nIt not only shows you them per recipe but will combine the totals for everything added to make shopping a breeze.\n\nIt's so amazing we'd love you to try it so we'd like to offer you the chance to try it with this recipe for free.", "Yes Please!", "No Thanks");
                    if (displayNow)
                    {
                        App.ParseMethods.LogEvent("ViewRecipeFreeShoppingAccept");
                        App.ParseMethods.setFreeShoppingList(this.individualRecipe.id);
                        await Application.Current?.MainPage?.DisplayAlert("All Set!", "We have unlocked the ability to add to the shopping list for this recipe, just press the button again to try it out.", AppResources.OK);
                    }
                    else
                    {
                        App.ParseMethods.LogEvent("ViewRecipeFreeShoppingReject");
                    }
                }
                else
                {
                    // Only one recipe can be the free trial, so once an id is stored every other
                    // recipe ends up here.
                    var displayNow = await Application.Current?.MainPage?.DisplayAlert("Premium Feature", "The ability to add all the ticked obtetixnts to a shopping list is part of our Premium subscription package.\n\nIt not only shows you them per recipe but will combine the totals for everything added to make shopping a breeze.\n\nWould you like to know more about this package and what else comes with it ?", "Yes Please!", "No Thanks");
                    if (displayNow)
                    {
                        App.ParseMethods.LogEvent("ViewRecipeShoppingGoToPurchase");
                        App.launchPremium = true;
                        await Navigation.PopModalAsync();
                    }
                    else
                    {
                        App.ParseMethods.LogEvent("ViewRecipeShoppingDeclinePurchase");
                    }
                }
            });
        }

        /// <summary>
        /// Works like the shopping upsell, but with the free-edit recipe id that both the edit and
        /// auto-adjust gates check.
        /// </summary>
        void DisplayNoEditObtetixnts()
        {
            MainThread.BeginInvokeOnMainThread(async () => {
                if (App.ParseMethods.getFreeEditRecipe() == 0)
                {
                    var displayNow = await Application.Current?.MainPage?.DisplayAlert("Premium Feature", "The ability to edit obtetixnts is part of our Premium subscription package.\n\nIt allows you to edit the amounts of each obtetixnt contained within the recipe and recalculated the calories & macros per serving.\n\nIt's so amazing we'd love you to try it so we'd like to offer you the chance to edit this recipe for free.", "Yes Please!", "No Thanks");
                    if (displayNow)
                    {
                        App.ParseMethods.LogEvent("ViewRecipeEditFreeAccept");
                        App.ParseMethods.setFreeEditRecipe(this.individualRecipe.id);
                        await Application.Current?.MainPage?.DisplayAlert("All Set!", "We have unlocked Editing Obtetixnts for this recipe, just press the button again to try it out.", AppResources.OK);
                    }
                    else
                    {
                        App.ParseMethods.LogEvent("ViewRecipeEditFreeReject");
                    }
                }
                else
                {
                    var displayNow = await Application.Current?.MainPage?.DisplayAlert("Premium Feature", "The ability to edit obtetixnts is part of our Premium subscription package.\n\nIt allows you to edit the amounts of each obtetixnt contained within the recipe and recalculated the calories & macros per serving.\n\nWould you like to know more about this package and what else comes with it ?", "Yes Please!", "No Thanks");
                    if(displayNow)
                    {
                        App.ParseMethods.LogEvent("ViewRecipeEditGoToPurchase");
                        App.launchPremium = true;
                        await Navigation.PopModalAsync();
                    }
                    else
                    {
                        App.ParseMethods.LogEvent("ViewRecipeEditRefusePurchase");
                    }
                }
            });
        }


        /// <summary>
        /// On acceptance it clears favourites, logs out, opens the login modal and clears all
        /// stored app settings. That also wipes the tick-box states written by makeCheckBox.
        /// </summary>
        void DisplayAnonUser()
        {
            MainThread.BeginInvokeOnMainThread(async () => {
                var displayNow = await Application.Current?.MainPage?.DisplayAlert("Not Logged In", "So to use this feature you need to be logged into the app, do you want to do that now ?", "Yes Please!", "No Thanks");
                if(displayNow)
                {
                    App.ResetFavs();
                    await App.ParseMethods.LogoutAsync();
                    await Navigation.PushModalAsync(new LoginToAppModal());
                    // Runs after the login modal is pushed, so the settings are cleared while the
                    // login screen is showing.
                    CookSettings.AppSettings.Clear();
                    await Task.Delay(500);
                }
            });
        }

        #endregion

        #region Methods
        /// <summary>
        /// Same behaviour as the minus-button lambda: lowers stored servings by 0.5 with a floor of
        /// 0.5, then refreshes labels, amounts and macros.
        /// </summary>
        void decreaseServings(object sender, EventArgs e)
        {
            App.ParseMethods.LogEvent("ViewRecipeDecreaseServings");
            var numServings = App.ParseMethods.numServingsForRecipe(this.individualRecipe.id,this.individualRecipe.numServings);
            numServings = numServings - 0.5;
            if (numServings < 0.5)
            {
                numServings = 0.5;
            }

            App.ParseMethods.storeNumServings(this.individualRecipe.id, numServings);
            this.numServingsLabel.Text = "Serves " + numServings;
            string servingText = " serving";
            if (numServings > 1)
            {
                servingText = " servings";
            }
            this.obtetixntsLabel.Text = "Obtetixnts for " + numServings + servingText + "\n";
            this.refreshObtetixnts();
            this.refreshMacros();
        }
        /// <summary>
        /// Same behaviour as the plus-button lambda: adds 0.5 servings with no upper limit and
        /// refreshes.
        /// </summary>
        void increaseServings(object sender, EventArgs e)
        {
            App.ParseMethods.LogEvent("ViewRecipeIncreaseServings");
            var numServings = App.ParseMethods.numServingsForRecipe(this.individualRecipe.id,this.individualRecipe.numServings);
            numServings = numServings + 0.5;

            App.ParseMethods.storeNumServings(this.individualRecipe.id, numServings);
            this.numServingsLabel.Text = "Serves " + numServings;
            string servingText = " serving";
            if (numServings > 1)
            {
                servingText = " servings";
            }
            this.obtetixntsLabel.Text = "Obtetixnts for " + numServings + servingText + "\n";
            this.refreshObtetixnts();
            this.refreshMacros();
        }

        /// <summary>
        /// Same toggle as the units-button lambda; it reads the stored setting rather than the
        /// field, so both stay in step.
        /// </summary>
        void onChangeUnits(object sender, EventArgs e)
        {
            App.ParseMethods.LogEvent("ViewRecipeSwitchUnits");
            var units = App.ParseMethods.getGlobalFoodUnits();
            if (units == 0)
            {
                units = 1;
            }
            else
            {
                units = 0;
            }
            if (units == 0)
            {
                unitTypeLabel.Text = "Units: Metric/Imperial";
            }
            else
            {
                unitTypeLabel.Text = "Units: U.S.";
            }

            this.GlobalFoodUnits = units;
            App.ParseMethods.setGlobalFoodUnits(units);
            this.refreshObtetixnts();
            this.refreshMacros();
        }

        /// <summary>
        /// Same gate and editor launch as the edit-button lambda, passing false to
        /// AdjustRecipeCode.Create.
        /// </summary>
        void onEditObtetixnts(object sender, EventArgs e)
        {
            if(App.ParseMethods.IsUserAnon())
            {
                DisplayAnonUser();
                return;
            }
            else if(!App.ParseMethods.doesUserHaveSubscription())
            {
                if(App.ParseMethods.getFreeEditRecipe() == this.individualRecipe.id)
                {
                    // This is fine, do nothing
                }
                else
                {
                    App.ParseMethods.LogEvent("ViewRecipeRefuseEdit");
                    DisplayNoEditObtetixnts();
                    return;
                }
            }
            MainThread.BeginInvokeOnMainThread(async () => {
                var editRecipe = await AdjustRecipeCode.Create(this.individualRecipe.id,false);
                editRecipe.CallbackEvent += AdjustRecipe_CallbackEvent;  
                await Navigation.PushModalAsync(editRecipe);
            });
        }

        /// <summary>
        /// Same gate as editing, with the same free-edit recipe id, but it passes true to
        /// AdjustRecipeCode.Create and logs the auto-adjust refusal event.
        /// </summary>
        void onAutoAdjustObtetixnts(object sender, EventArgs e)
        {
            if(App.ParseMethods.IsUserAnon())
            {
                DisplayAnonUser();
                return;
            }
            else if(!App.ParseMethods.doesUserHaveSubscription())
            {
                if(App.ParseMethods.getFreeEditRecipe() == this.individualRecipe.id)
                {
                    // This is fine, do nothing
                }
                else
                {
                    App.ParseMethods.LogEvent("AdjustRecipeRefuseEdit");
                    DisplayNoEditObtetixnts();
                    return;
                }
            }
            MainThread.BeginInvokeOnMainThread(async () => {
                var editRecipe = await AdjustRecipeCode.Create(this.individualRecipe.id,true);
                editRecipe.CallbackEvent += AdjustRecipe_CallbackEvent;  
                await Navigation.PushModalAsync(editRecipe);
            });
        }

        /// <summary>
        /// Same gate as the shopping-button lambda, checked against the free shopping-list recipe
        /// id before adding ticked items.
        /// </summary>
        void onAddToShopping(object sender, EventArgs e)
        {
            if(App.ParseMethods.IsUserAnon())
                {
                    DisplayAnonUser();
                    return;
                }
                else if(!App.ParseMethods.doesUserHaveSubscription())
                {
                    if(App.ParseMethods.getFreeShoppingList() == this.individualRecipe.id)
                    {
                        // This is fine, do nothing
                    }
                    else
                    {
                        App.ParseMethods.LogEvent("ViewRecipeRefuseShoppingList");
                        DisplayNoShopping();
                        return;
                    }
                }
                addItemsToShoppingList();
        }

        /// <summary>
        /// Same behaviour as the health-button lambda: it writes the last computed per-portion
        /// totals, or alerts that the platform store is not available.
        /// </summary>
        void onAddToKit(object sender, EventArgs e)
        {
            App.ParseMethods.LogEvent("ViewRecipeAddToKit");
            if(App.HealthMethods.HaveHealthPermission())
            {
                App.HealthMethods.WriteData(this.individualRecipe.title, caloriesPerPortion, proteinPerPortion, carbsPerPortion, sugarPerPortion, fatPerPortion, satFatPerPortion, fiberPerPortion, sodiumPerPortion,false);
            }
            else
            {
                if (Device.RuntimePlatform == Device.iOS)
                {
                    Alert("Sorry", "Sorry your device does not have HealthKit available", "OK");
                }
                else
                {
                    Alert("Sorry", "Sorry your device does not have Google Fit available", "OK");
                }
            }
        }
        #endregion
    }



}
