/*
 * Shows a search popup whose entry text is broadcast with MessagingCenter under the "search"
 * message, after which every open popup is closed. The keyboard's Completed path and the Search
 * button both send and store the term in searchString, but they differ: the keyboard accepts any
 * non-empty text and closes only when it sends, while the button needs two or more characters and
 * always closes. Cancel sets pressedCancel, which the keyboard path checks after a short delay so
 * that a late completion does not search.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridavel
{
    public partial class SearchRecipe : PopupPage
    {
        /// <summary>
        /// Set only by the Cancel handler and never reset, so once it is set this instance ignores
        /// every later keyboard completion.
        /// </summary>
        bool pressedCancel;
        public SearchRecipe()
        {

            InitializeComponent();
            pressedCancel = false;
  
            entryDetails.ReturnType = ReturnType.Search;
            entryDetails.Completed += async (sender, e) =>
            {
                // The delay lets a Cancel tap that caused the completion set pressedCancel before
                // it is checked below.
                await System.Threading.Tasks.Task.Delay(200);

                if (pressedCancel)
                    return;


                if (entryDetails != null)
                {
                    // A single character such as "a" passes here; empty text leaves the popup
                    // open.
                    if (entryDetails.Text != null && entryDetails.Text.Length > 0)
                    {
                        entryDetails.Unfocus();
                        searchString = entryDetails.Text;
                        MessagingCenter.Send(this, "search", searchString);


                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
                    }

                }

            };

            entryDetails.Unfocus();
            entryDetails.Text = "";
        }

        /// <summary>
        /// OnAppearing copies this into the entry, so a reused instance reopens with its last term.
        /// </summary>
        public string searchString
        {
            get; set;
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            entryDetails.Text = searchString;
            entryDetails.Focus();
        }


        public async void OnSearchButtonClicked(object sender, EventArgs args)
        {
            if (entryDetails != null )
            {
                entryDetails.Unfocus();

                if (entryDetails != null)
                {
                    // Needs at least two characters, so "a" is not broadcast.
                    if (entryDetails.Text != null && entryDetails.Text.Length > 1)
                    {
                        searchString = entryDetails.Text;
                        MessagingCenter.Send(this, "search", searchString);
                    }
                }
            }

            // Runs even when nothing was sent, so a short or empty term just closes the popup.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
        }

    public async void OnButtonNavigateClicked(object sender, EventArgs args)
        {
            pressedCancel = true;
            entryDetails.IsEnabled = false;

            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAllAsync();
           
  
        }

        #region Overrides

        protected override bool OnBackButtonPressed()
        {
            return false;
        }

        // Invoked when background is clicked
        protected override bool OnBackgroundClicked()
        {
            // Returning false keeps the popup open when the background is tapped.
            return false;
        }

        // Invoked when Appearing animation is ending
        protected override async System.Threading.Tasks.Task OnAppearingAnimationEndAsync()
        {
        }

        #endregion
    }
}
