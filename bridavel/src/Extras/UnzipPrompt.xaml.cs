/*
 * Busy popup whose label changes to the plan-fetching text when constructed with true. Back
 * presses are swallowed, and tapping the close icon pops every open popup.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace bridavel.Extras
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class UnzipPrompt : PopupPage
	{
		public UnzipPrompt (bool bTraining = false)
		{
			InitializeComponent ();
			// Must come after InitializeComponent, which creates msg.
			if (bTraining)
				msg.Text = "Fetching Plans ...";
		}

		protected override bool OnBackButtonPressed() {
			// Returning true marks the press as handled, so back does not dismiss the popup.
			return true;
		}



		protected override async Task OnAppearingAnimationEndAsync() {
			if (!IsAnimationEnabled) {
				return;
			}
			var closegroup = Task.WhenAll (
				CloseImage.FadeTo (1),
				CloseImage.ScaleTo (1, 250, Easing.SpringOut),
				CloseImage.RotateTo (0));
			await closegroup;
			DownloadPopup.RaiseChild (CloseImage);
		}

		void OnCloseButtonTapped(object sender, EventArgs e)
		{
			CloseAllPopup ();
		}

		async void CloseAllPopup()
		{
			try {

				// Exceptions are swallowed so that a failed pop cannot escape this async void
				// method.
				await PopupNavigation.Instance.PopAllAsync ();
			} catch {
			}

		}
	}
}
