/*
 * Builds a card listing a recipe's notes: a bold "Recipe Notes" title, then one row per note made
 * of a bullet and the note text, stacked inside a silver-bordered MaterialFrame that sits in an
 * outer margined stack. All of the layout is built once in the constructor from the passed recipe,
 * so notes changed later are not shown unless a new view is built.
 */
using System;
using System.Linq;
using Xamarin.Forms;

namespace bridavel
{
    public class newTipsContentView : ContentView
    {
        /// <summary>
        /// Kept from the constructor; the layout reads its notes list only while it is being built.
        /// </summary>
        private recipeItem individualRecipe;
        public newTipsContentView(recipeItem passedRecipe)
        {
            individualRecipe = passedRecipe;
            StackLayout stackHolder = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(5, 10, 5, 10),
                
            };

            StackLayout frameHolderStackLayout = new StackLayout
            {
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(3, 3, 3, 3)
            };

            // Added before the loop, so the heading stays first even when the recipe has no notes
            // and the card shows only the title.
            ExtendedLabel title = new ExtendedLabel
            {
                Text = "Recipe Notes",
                TextColor = Color.Black,
                FontSize = 22,
                Margin = new Thickness(2, 8, 5, 10), //L,T,R,B
            };
            title.FontFamily = App.robotoBoldFont;
            frameHolderStackLayout.Children.Add(title);

            // Each note gets its own grid, added in list order, so notes appear top to bottom as
            // stored.
            for(int i = 0; i < individualRecipe.notes.Count(); i++)
            {
                Grid noteLineGrid = new Grid();
                noteLineGrid.RowSpacing = 1;
                noteLineGrid.ColumnSpacing = 1;
                noteLineGrid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                // The first column is Auto so it shrinks to the bullet's width; the four Star
                // columns after it share the rest equally.
                noteLineGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto) });
                noteLineGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                noteLineGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                noteLineGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                noteLineGrid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });

                ExtendedLabel bulletpoint = new ExtendedLabel
                {
                    Text = "• ",
                    TextColor = Color.Black,
                    FontSize = 18,
                    Margin = new Thickness(2, 2, 2, 2), //L,T,R,B

                };
                bulletpoint.FontFamily = App.robotoLightFont;

                ExtendedLabel notelabel = new ExtendedLabel
                {
                    Text = individualRecipe.notes[i],
                    TextColor = Color.Black,
                    FontSize = 18,
                    Margin = new Thickness(2, 2, 2, 2), //L,T,R,B

                };
                notelabel.FontFamily = App.robotoLightFont;

                noteLineGrid.Children.Add(bulletpoint, 0, 0);
                noteLineGrid.Children.Add(notelabel, 1, 0);
                // Spanning columns 1 to 4 lets the note take all the width left after the bullet,
                // so long notes wrap beside the bullet instead of under it.
                Grid.SetColumnSpan(notelabel, 4);

                frameHolderStackLayout.Children.Add(noteLineGrid);
            }

            // Center horizontal placement sizes the frame to its content rather than stretching it
            // across the outer stack.
            MaterialFrame frameHolder = new MaterialFrame
            {
                Content = frameHolderStackLayout,
                BorderColor = Xamarin.Forms.Color.Silver,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.Center,
            };
            
            stackHolder.Children.Add(frameHolder);
            // The outer stack supplies the 5/10 margin around the frame and becomes the view's
            // whole content.
            this.Content = stackHolder;
        }
    }
}
