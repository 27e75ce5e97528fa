/*
 * Shows a three-step swipeable introduction and closes it from the last step by popping the modal
 * stack. The constructor first offsets the top of the layout on iOS, then builds a carousel over
 * the items 0, 1 and 2, which FrontTemplateSelector turns into help views. Each PositionSelected
 * event copies the carousel's position into _selectedPosition. That field then drives Prev
 * visibility, the Next label and the title.
 */
using System;
using System.Collections.Generic;
using CarouselView.FormsPlugin.Abstractions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridavel.LaunchHelp
{
    public partial class FrontPage : ContentPage
    {
        private CarouselViewControl _carouselLayout;
        private FrontTemplateSelector _carouselTemplatePicker;
        private int _selectedPosition;

        public FrontPage()
        {
            InitializeComponent();
            //need this because top of screen not sensitive on iPhones with no physical home button , adjust the StackLayout manually this way
            if (Device.RuntimePlatform == Device.iOS)
            {
                // The platform service returns the safe-area insets. When the top inset is
                // positive it moves to topStack and is zeroed in the page padding, so it is
                // applied only once. For example, a top inset of 44 gives topStack 44 and the page
                // 0, with the other sides kept.
                var thick = DependencyService.Get<IHelperClasses>().SafeArea();
                if (thick.Top > 0)
                {
                    topStack.Padding = new Thickness(0, thick.Top, 0, 0);
                    thick.Top = 0;
                    Padding = thick;
                }
                else
                {
                    // With no top inset, a fixed 20-unit offset is used instead.
                    topStack.Padding = new Thickness(0, 20, 0, 0);
                }
            }

            BuildCarousel();
        }

        private void BuildCarousel()
        {
            _carouselLayout = new CarouselViewControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White
            };
            _carouselTemplatePicker = new FrontTemplateSelector();
            _carouselLayout.ItemTemplate = _carouselTemplatePicker;

            // Each value is a page index handed to the selector. The literal 2 in OnNextPressed
            // and ConfigureButtons assumes exactly three items.
            var items = new List<int> { 0, 1, 2 };
            _carouselLayout.ItemsSource = items;

            // This handler is the only place _selectedPosition changes. The Prev and Next buttons
            // just move Position and rely on this event to refresh the title and buttons.
            _carouselLayout.PositionSelected += PositionSelected;
            _carouselLayout.IsSwipeEnabled = true; // Enables swipe
            _carouselLayout.ShowIndicators = true; // Shows the Indicators
            FrontPageStack.Children.Add(_carouselLayout);
        }

        public void PositionSelected(object sender, PositionSelectedEventArgs args)
        {
            _selectedPosition = _carouselLayout.Position;
            ConfigureButtons();
            ConfigureTitle();
        }

        private void ConfigureTitle()
        {
            switch (_selectedPosition)
            {
                case 0:
                    TitleLabel.Text = "Welcome";
                    break;
                case 1:
                    TitleLabel.Text = "Handy Tips";
                    break;
                // Covers position 2 and any other index.
                default:
                    TitleLabel.Text = "More Tips & Enjoy";
                    break;
            }
        }

        public void OnPrevPressed(object sender, EventArgs args)
        {
            if (_selectedPosition > 0)
                _carouselLayout.Position--;
        }

        public async void OnNextPressed(object sender, EventArgs args)
        {
            // On the last index (2), Next leaves the introduction instead of advancing.
            if (_selectedPosition < 2)
            {
                _carouselLayout.Position++;
            }
            else
                await Navigation.PopModalAsync();
        }

        private void ConfigureButtons()
        {
            PrevBtn.IsVisible = _selectedPosition > 0;
            if (_selectedPosition == 2)
            {
                NextBtn.ExtraText = "  Done";
            }
            else
                NextBtn.ExtraText = "  Next";
        }
    }
}
