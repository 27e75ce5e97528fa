/*
 * Shows one image file in a popup, loaded from the name given to the constructor, and closes all
 * open popups when its button is tapped.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Rg.Plugins.Popup.Services;


namespace bridavel
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
   
    public partial class BigImage 
    {
        public BigImage(String imageName)
        {
            InitializeComponent();
            // The name must exist after InitializeComponent creates RecipeImage, which is read as
            // a file name.
            RecipeImage.Source = ImageSource.FromFile(imageName);
        }

        public async void OnButtonNavigateClicked(System.Object sender, System.EventArgs args)
        {
            // PopAllAsync clears the whole popup stack, not just this page; true animates it.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync(true);
        }

        protected override bool OnBackButtonPressed()
        {
            // Returning false leaves the back press unhandled here.
            return false;
        }

        protected override bool OnBackgroundClicked()
        {
            // Returning false leaves the background tap unhandled here.
            return false;
        }
    }
}
