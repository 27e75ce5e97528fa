/*
 * Builds a bordered card for a recipe's introduction: a word-wrapped intro label, followed by a
 * video button that appears only when the recipe carries a usable YouTube value. Both sit in an
 * inner stack wrapped by a MaterialFrame, and that frame is the single child of the outer stack
 * set as Content.
 */
using System;
using Xamarin.Forms;

namespace bridavel
{
	public class newIntroContentView : ContentView
	{
		recipeItem individualRecipe;
		public newIntroContentView(recipeItem passedRecipe)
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
			Label lbl_Intro = new Label
			{
				Text = individualRecipe.introText,
				TextColor = Color.Black,
				FontSize = 18,
				HorizontalTextAlignment = TextAlignment.Start,
				LineBreakMode = LineBreakMode.WordWrap
			};
			lbl_Intro.FontFamily = App.robotoLightFont;
			groupStack.Children.Add(lbl_Intro);


			// Null is checked first so Length is never read on null; an empty or one-character
			// value also shows no button.
			if (individualRecipe.youtube != null && individualRecipe.youtube.Length > 1)
			{
				ExtendedIconButton videoButton = new ExtendedIconButton()
				{
					Margin = new Thickness(5, 10, 5, 10),
					TextColor = Color.White,
					FontSize = 16,
					BackgroundColor = Color.FromHex("E65100"),
					ExtraText = "   Watch Recipe Video On YouTube",
					ExtraIcon = "fab-youtube"
				};
				// The handler logs a usage event before it pushes the video page modally with the
				// recipe's title and YouTube value.
				videoButton.Clicked += async (sender, e) =>
				{
					App.ParseMethods.LogEvent("ViewRecipeWatchVideo");
					await Navigation.PushModalAsync(new VideoPopup(individualRecipe.title, individualRecipe.youtube), true);
				};

				groupStack.Children.Add(videoButton);
			}
			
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
	}
}
