/*
 * Builds the recipe's closing card. It starts with a credit block: a heading, a round image, a
 * name label and a button that opens a website in a modal browser page. A "Categories" heading and
 * a bulleted list of the recipe's tags follow. categories() turns each tag into a row by finding
 * its entry in the master tag list from Recipes.FrontPageDataSource and showing that entry's
 * DisplayName through makeItem. Everything is placed in an inner stack wrapped in a MaterialFrame,
 * which the outer stack holds as Content.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace bridavel
{
	public class newOutroContentView : ContentView
	{
		recipeItem individualRecipe;
		public newOutroContentView(recipeItem passedRecipe)
		{
			individualRecipe = passedRecipe;
			Thickness groupMargin = new Thickness(5, 10, 5, 10);
			var mainStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = groupMargin,
				Spacing = 1
			};
			var groupStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(3)
			};
			// The credit items stack vertically in a column requested at 100 units wide, and each
			// item is centred by its own CenterAndExpand option.
			MR.Gestures.StackLayout preImageStack = new MR.Gestures.StackLayout
			{
				Orientation = StackOrientation.Vertical,
				WidthRequest = 100
			};
			ExtendedLabel lbl_Credit = new ExtendedLabel
			{
				Text = "Recipe by",
				TextColor = Color.Black,
				FontSize = 20,
				FontAttributes = FontAttributes.Bold,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(0, 5, 0, 2),
			};
			lbl_Credit.FontFamily = App.robotoBoldFont;
			ImageCircle.Forms.Plugin.Abstractions.CircleImage aboutImage = new ImageCircle.Forms.Plugin.Abstractions.CircleImage
			{
				Source = ImageSource.FromFile("mydietburble.jpg"),
				Aspect = Aspect.AspectFill,
				HeightRequest = 50,
				WidthRequest = 50,
				BorderThickness = 3,
				BorderColor = Color.Black,
				HorizontalOptions = LayoutOptions.CenterAndExpand
			};
			ExtendedLabel lbl_store = new ExtendedLabel
			{
				Text = "Gallelin - ZennoVex",
				TextColor = Color.Black,
				FontSize = 17,
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Margin = new Thickness(0, 4, 0, 2),
			};
			lbl_store.FontFamily = App.robotoBoldFont;
			ExtendedIconButton aboutButton = new ExtendedIconButton()
			{
				Margin = new Thickness(5, 10, 5, 10),
				TextColor = Color.White,
				FontSize = 16,
				BackgroundColor = Color.FromHex("00897B"),
				ExtraText = "   Visit Website",
				ExtraIcon = "fas-external-link-square-alt"
			};
			aboutButton.Clicked += aboutButton_Clicked;
			preImageStack.Children.Add(lbl_Credit);
			preImageStack.Children.Add(aboutImage);
			preImageStack.Children.Add(lbl_store);
			preImageStack.Children.Add(aboutButton);
			ExtendedLabel lbl_Categories = new ExtendedLabel
			{
				Text = "Categories",
				TextColor = Color.Black,
				FontSize = 18,
				Margin = new Thickness(2, 8, 5, 2)
			};
			lbl_Categories.FontFamily = App.robotoRegularFont;
			groupStack.Children.Add(preImageStack);
			groupStack.Children.Add(lbl_Categories);
			groupStack.Children.Add(categories());

			MaterialFrame outlineView = new MaterialFrame
			{
				BorderColor = Color.Silver,
				Content = groupStack,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				HorizontalOptions = LayoutOptions.Center
			};



			mainStack.Children.Add(outlineView);


			Content = mainStack;
		}

		/// <summary>
		/// Builds one category row with the same layout as a method step: a bullet in an Auto
		/// column and the name spanning four equal star columns. These rows have no tap handling,
		/// and IsStrikeThrough stays false.
		/// </summary>
		Grid makeItem(string name)
		{
			var categoryLineGrid = new Grid
			{
				RowSpacing = 1,
				ColumnSpacing = 1
			};
			categoryLineGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			categoryLineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
			categoryLineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			categoryLineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			categoryLineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			categoryLineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });




			ExtendedLabel lbl_Star = new ExtendedLabel
			{
				Text = "\u2022 ",
				TextColor = Color.Black,
				FontSize = 18,
				Margin = new Thickness(2, 2, 2, 2)
			};
			lbl_Star.FontFamily = App.robotoLightFont;

			ExtendedLabel lbl_Category = new ExtendedLabel()
			{
				Text = name,
				TextColor = Color.Black,
				FontSize = 18,
				IsStrikeThrough = false,
				Margin = new Thickness(2, 2, 2, 2)
			};
			lbl_Category.FontFamily = App.robotoLightFont;
			categoryLineGrid.Children.Add(lbl_Star, 0, 0);
			categoryLineGrid.Children.Add(lbl_Category, 1, 0);
			Grid.SetColumnSpan(lbl_Category, 4);
			return categoryLineGrid;

		}

		/// <summary>
		/// Rows follow the order of the recipe's tags, not the master list, so a tag listed twice
		/// in the recipe yields two rows.
		/// </summary>
		StackLayout categories()
		{
			var tagsList = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = new Thickness(15, 10, 15, 10)
			};
			// The master list is fetched once per call, before the loop, and is then searched
			// linearly for every tag.
			List<Recipes.NewMasterTag> masterTagList = Recipes.FrontPageDataSource.GetTagList(true, true);
			for (int i = 0; i < individualRecipe.tags.Count(); i++)
			{
				string tag = individualRecipe.tags[i];
				bool foundTag = false;
				string displayName = string.Empty;

				foreach (Recipes.NewMasterTag singleTag in masterTagList)
				{
					// Because of the break, the first master entry whose Tags equals the tag wins,
					// and later matches are ignored.
					if ((tag.Equals(singleTag.Tags)))
					{
						foundTag = true;
						displayName = singleTag.DisplayName;
						break;
					}
				}
				// A tag with no master entry is skipped, producing no row and no placeholder; an
				// empty tag list leaves the stack empty.
				if (foundTag)
				{
					tagsList.Children.Add(makeItem(displayName));
				}
			}
			return tagsList;
		}

		/// <summary>
		/// Logs a usage event, then pushes a modal browser page with a fixed title and address. The
		/// handler is async void because it is an event handler, so nothing awaits it.
		/// </summary>
		async void aboutButton_Clicked(object sender, EventArgs e)
		{
			App.ParseMethods.LogEvent("ViewRecipeVisitWebsite");
			await Navigation.PushModalAsync(new Extras.BrowserPage("ZennoVex", "https://zennovex.example/about/"), true);
		}
	}
}
