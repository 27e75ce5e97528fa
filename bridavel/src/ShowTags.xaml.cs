/*
 * Builds a pop-up that lists, once each, the category names whose pipe-separated tag string
 * contains one of the recipe's tags. The constructor sets the title and loads the full category
 * list into workingList. Create then calls makeGrid, which matches the tags against that list and
 * appends one bulleted row per name below the two labels that the markup already places in
 * mainGrid. The close button pops every open pop-up.
 */
using FFImageLoading.Forms;
using Rg.Plugins.Popup.Services;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridavel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ShowTags : PopupPage
    {
        /// <summary>
        /// Loaded once in the constructor and only read afterwards by makeGrid.
        /// </summary>
        readonly List<Recipes.NewMasterTag> workingList;

        public ShowTags(String title, String []tags)
        {
            InitializeComponent();
            recipeTitle.Text = title;
            currentTags = tags;

            workingList = Recipes.FrontPageDataSource.GetTagList(false, true);
        }

        string[] currentTags { get; }

        /// <summary>
        /// Call this rather than the constructor so the rows exist before the page is pushed;
        /// makeGrid runs synchronously before the await in Initialize.
        /// </summary>
        public static async Task<ShowTags> Create(String title, String[] tags)
        {
            var myClass = new ShowTags(title, tags);
            await myClass.Initialize();
            return myClass;
        }

        async Task Initialize()
        {
            makeGrid();
            await Task.Yield();
        }

        void makeGrid()
        {
            recipeTitle.FontFamily = App.robotoRegularFont;
            recipeTitle.FontAttributes = FontAttributes.Bold;
            var namesList = new List<String>();
            // currentTags and its entries must be non-null, since Length and tag.Equals are called
            // on them. Matching is exact and case-sensitive: tag "vegan" matches a category whose
            // Tags is "quick|vegan" but not one holding "Vegan". A category matching two of the
            // tags is added twice here.
            for (var i = 0; i < currentTags.Length; i++)
            {
                var tag = currentTags[i];
                foreach (var item in workingList)
                {
                    var tagParts = item.Tags.Split('|');
                    foreach (var part in tagParts)
                    {
                        if(tag.Equals(part))
                        {
                           namesList.Add(item.DisplayName); 
                        }
                    }
                }
            }
            
            // Distinct removes the repeats and keeps first-seen order, so rows follow the order of
            // the tags and then of workingList. It compares display names, so two categories
            // sharing a name give one row. With no matches no rows are added.
            foreach (var item in namesList.Distinct().ToList())
            {
                mainGrid.Children.Add(makeItem(item));
            }
        }

        Grid makeItem(String name)
        {
            // Five equal star columns give the bullet one fifth of the width and the name four
            // fifths. For 300 units of width, (300 - 4 × 1 spacing) / 5 = 59.2 for the bullet.
            Grid parentGrid = new Grid
            {
                RowSpacing = 1,
                ColumnSpacing = 1
            };
            parentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

            parentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            parentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            parentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            parentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            parentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            var dot = new ExtendedLabel
            {
                Text = "• ",
                TextColor = Color.Black,
                FontSize = 18,
                Margin = new Thickness(2,2,2,2)

            };
            dot.FontFamily = App.robotoLightFont;

            var normalText = new ExtendedLabel
            {
                Text = name,
                TextColor = Color.Black,
                FontSize = 18,
                IsStrikeThrough = false,
                Margin = new Thickness(2, 2, 2, 2)

            };
            normalText.FontFamily = App.robotoLightFont;

            // The arguments after the view are column, then row.
            parentGrid.Children.Add(dot, 0, 0);
            parentGrid.Children.Add(normalText, 1, 0);
            Grid.SetColumnSpan(normalText, 4);

            return parentGrid;
        }

        Label makeLabel(Recipes.NewMasterTag item)
        {
            return new Label
            {
                Text = item.DisplayName,
                TextColor = Color.Black,
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.Center
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }


        public async void OnButtonCreateClicked(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAllAsync();
        }

        /// <summary>
        /// The close button in the markup is wired here; PopAllAsync also closes any other pop-ups
        /// stacked above or below this one.
        /// </summary>
        public async void OnButtonApplyClicked(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAllAsync();
        }

        public async void OnButtonCancelClicked(object sender, EventArgs args)
        {
            await PopupNavigation.Instance.PopAllAsync();
        }

        protected override async Task OnAppearingAnimationEndAsync()
        {
        }

        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        protected override bool OnBackgroundClicked()
        {
            return false;
        }

    }
}
