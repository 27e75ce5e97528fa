/*
 * Builds the recipe's method card: a header with a title and a reset button, one bulleted,
 * tappable label per method step, and then the post-method text. Each step's crossed-off state is
 * stored in CookSettings under the key "method-" + recipe id + "-" + step index. That state is
 * read when a row is built and written on every tap or reset. The methodLabels list ties these
 * together: a label's position in it is the step index used in the key. Tap handling and reset
 * therefore both depend on labels being added in method order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using bridavel.Extras;
using Xamarin.Forms;

namespace bridavel
{
	public class newMethodView : ContentView
	{
		recipeItem individualRecipe;
		List<Label> methodLabels;
		public newMethodView(recipeItem passedRecipe)
		{
			methodLabels = new List<Label>();
			individualRecipe = passedRecipe;
			Thickness groupMargin = new Thickness(5, 10, 5, 5);
			var mainStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Margin = groupMargin
			};
			var groupStack = new StackLayout
			{
				Orientation = StackOrientation.Vertical,
				Padding = new Thickness(3)
			};
			var headerGrid = new Grid()
			{
				RowSpacing = 1,
				ColumnSpacing = 1,
				Padding = new Thickness(0, 0, 0, 5),
				BackgroundColor = Color.White,
				HeightRequest = 50
			};
			headerGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
			// Star widths 40 and 60 split the header so the title takes 40% of the width and the
			// reset button's cell takes 60%.
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) });
			headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(60, GridUnitType.Star) });
			ExtendedLabel lbl_Method = new ExtendedLabel
			{
				Text = "Method",
				TextColor = Color.Black,
				FontSize = 22,
				Margin = new Thickness(2, 8, 5, 10)
			};
			lbl_Method.FontFamily = App.robotoBoldFont;
			headerGrid.Children.Add(lbl_Method, 0, 0);
			ExtendedIconButton resetButton = new ExtendedIconButton()
			{
				TextColor = Color.White,
				FontSize = 16,
				ExtraText = " Reset Method",
				WidthRequest = 260,
				Margin = new Thickness(5, 5, 5, 5),
				ExtraIcon = "fas-sync-alt",
				HorizontalOptions = LayoutOptions.EndAndExpand,
				BackgroundColor = Color.FromHex("9C27B0")
			};

			resetButton.Clicked += (sender, e) =>
			{
				App.ParseMethods.LogEvent("ViewRecipeResetMethod");
				// Every step is reset and stored as false under its own key, so reopening the
				// recipe shows all steps uncrossed.
				for (int i = 0; i < methodLabels.Count(); i++)
				{
					Label resetLabel = methodLabels[i];
					resetLabel.TextDecorations = TextDecorations.None;
					resetLabel.TextColor = Color.Black;
					// Appending a space changes Text on each reset; the tap handler does the same,
					// so a label gains one trailing space per action.
					resetLabel.Text = resetLabel.Text + " ";
					string methodKey = "method-" + individualRecipe.id + "-" + i.ToString();
					CookSettings.AppSettings.AddOrUpdateValue(methodKey, false);
				}
				// Sends the ScrollPic message with argument 1, with this view as sender, once all
				// steps are cleared.
				MessagingCenter.Send<newMethodView, int>(this, "ScrollPic", 1);
			};

			headerGrid.Children.Add(resetButton, 1, 0);

			groupStack.Children.Add(headerGrid);

			// A single recognizer is shared by every step label; the sender tells which label was
			// tapped.
			var tapGestureRecognizer = new TapGestureRecognizer();
			tapGestureRecognizer.Tapped += (s, e) =>
			{
				App.ParseMethods.LogEvent("ViewRecipeCrossOffItem");
				var tappedLabel = s as Label;
				int index = 0;
				index = 0;
				// Linear search for the tapped label's position. With three steps, tapping the
				// second stops at index 1, giving the key method-<id>-1.
				for (; index < methodLabels.Count(); index++)
				{
					if (tappedLabel == methodLabels[index])
					{
						break;
					}
				}
				// The current state is read from the decoration, where Strikethrough means crossed
				// off. It is then negated, so a plain label becomes gray and struck through, and a
				// struck label returns to black.
				bool bCrossItOff = false;
				if (tappedLabel.TextDecorations == TextDecorations.None)
				{
					bCrossItOff = false;
				}
				else
				{
					bCrossItOff = true;
				}
				bCrossItOff = !bCrossItOff;
				if (!bCrossItOff)
				{
					tappedLabel.TextColor = Color.Black;
					tappedLabel.TextDecorations = TextDecorations.None;
				}
				else
				{
					tappedLabel.TextColor = Color.Gray;
					tappedLabel.TextDecorations = TextDecorations.Strikethrough;
				}
				tappedLabel.Text = tappedLabel.Text + " ";
				// The new state is stored in the same key format that the constructor reads back.
				string methodKey = "method-" + individualRecipe.id.ToString() + "-" + index.ToString();
				CookSettings.AppSettings.AddOrUpdateValue(methodKey, bCrossItOff);
			};
			for (int i = 0; i < individualRecipe.method.Count(); i++)
			{
				Grid methodLineGrid = new Grid
				{
					RowSpacing = 1,
					ColumnSpacing = 1
				};
				methodLineGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) });
				// One Auto column fits the bullet. The four equal star columns are spanned by the
				// step's stack, so the text takes the remaining width.
				methodLineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Auto) });
				methodLineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				methodLineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				methodLineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
				methodLineGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });




				Label lbl_Star = new Label
				{
					Text = "\u2022 ",
					TextColor = Color.Black,
					FontSize = 18,
					Margin = new Thickness(2, 2, 2, 2)
				};
				lbl_Star.FontFamily = App.robotoLightFont;

				Label lbl_Step = new Label()
				{
					Text = individualRecipe.method[i],
					TextColor = Color.Black,
					FontSize = 18,
					TextDecorations = TextDecorations.None,
					LineBreakMode = LineBreakMode.WordWrap,
					Margin = new Thickness(2, 2, 2, 2)
				};
				lbl_Step.FontFamily = App.robotoLightFont;
				string methodKey = "method-" + individualRecipe.id + "-" + i;
				// Restores the saved state; a key never written defaults to false, so new steps
				// start uncrossed.
				if (!CookSettings.AppSettings.GetValueOrDefault(methodKey, false))
				{
					lbl_Step.TextColor = Color.Black;
					lbl_Step.TextDecorations = TextDecorations.None;
				}
				else
				{
					lbl_Step.TextColor = Color.Gray;
					lbl_Step.TextDecorations = TextDecorations.Strikethrough;
				}
				methodLabels.Add(lbl_Step);
				StackLayout methodPreStack = new StackLayout()
				{
					HorizontalOptions = LayoutOptions.FillAndExpand,
					VerticalOptions = LayoutOptions.FillAndExpand
				};
				methodPreStack.Children.Add(lbl_Step);
				methodLineGrid.Children.Add(lbl_Star, 0, 0);
				methodLineGrid.Children.Add(methodPreStack, 1, 0);
				Grid.SetColumnSpan(methodPreStack, 4);
				// The shared recognizer is attached to the step label, not the row, so tapping the
				// bullet does not toggle a step.
				lbl_Step.GestureRecognizers.Add(tapGestureRecognizer);
				groupStack.Children.Add(methodLineGrid);
			}
			Label lbl_PostMethod = new Label
			{
				Text = individualRecipe.postMethodText,
				TextColor = Color.Black,
				FontSize = 18,
				Margin = new Thickness(5, 2, 5, 2)
			};
			lbl_PostMethod.FontFamily = App.robotoLightFont;
			groupStack.Children.Add(lbl_PostMethod);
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
