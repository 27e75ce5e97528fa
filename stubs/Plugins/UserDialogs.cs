// Stand-in for Acr.UserDialogs: progress dialogs are small popups shown on top of the app's pages.
using System;
using System.Linq;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Acr.UserDialogs
{
    public enum MaskType { Black, None }

    public interface IProgressDialog : IDisposable
    {
        string Title { get; set; }
        bool IsShowing { get; }
        void Show();
        void Hide();
    }

    public class ProgressDialogConfig
    {
        public string Title { get; set; }
        public bool IsDeterministic { get; set; }
        public MaskType? MaskType { get; set; }
        public string CancelText { get; set; }
        public Action OnCancel { get; set; }

        public ProgressDialogConfig SetTitle(string title) { Title = title; return this; }
        public ProgressDialogConfig SetIsDeterministic(bool isDeterministic) { IsDeterministic = isDeterministic; return this; }
        public ProgressDialogConfig SetMaskType(MaskType maskType) { MaskType = maskType; return this; }
        /// <summary>Makes the dialog cancellable: a cancel button (and the back button) hide it and run onCancel.</summary>
        public ProgressDialogConfig SetCancel(string cancelText = null, Action onCancel = null)
        {
            CancelText = cancelText ?? "Cancel";
            OnCancel = onCancel ?? (() => { });
            return this;
        }
    }

    public interface IUserDialogs
    {
        IProgressDialog Progress(ProgressDialogConfig config);
    }

    public static class UserDialogs
    {
        static IUserDialogs instance;

        /// <summary>The dialogs go on the phone's screen above whichever activity is on top, so the activity itself is not kept.</summary>
        public static void Init(Func<Android.App.Activity> topActivityFunc)
        {
            // This stub ignores topActivityFunc, whereas Acr.UserDialogs on Android keeps it and
            // shows each dialog on the activity it returns.
            instance = new UserDialogsImpl();
        }

        public static IUserDialogs Instance
        {
            get
            {
                if (instance == null) throw new ArgumentException("UserDialogs.Init has not been called.");
                return instance;
            }
            set { instance = value; }
        }
    }

    public class UserDialogsImpl : IUserDialogs
    {
        public IProgressDialog Progress(ProgressDialogConfig config) => new ProgressDialog(config);
    }

    /// <summary>A progress dialog: a popup holding its title, a busy indicator and, when cancellable, a cancel button.</summary>
    internal class ProgressDialog : IProgressDialog
    {
        readonly ProgressDialogConfig config;
        readonly DialogPage page;

        public ProgressDialog(ProgressDialogConfig config)
        {
            this.config = config ?? throw new ArgumentNullException(nameof(config));
            page = new DialogPage(this);
        }

        public string Title
        {
            get => page.TitleLabel.Text;
            set => page.TitleLabel.Text = value;
        }

        public bool IsShowing { get; private set; }

        public void Show()
        {
            if (IsShowing) return;
            IsShowing = true;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (IsShowing && !PopupNavigation.Instance.PopupStack.Contains(page))
                    PopupNavigation.Instance.PushAsync(page, false);
            });
        }

        public void Hide()
        {
            if (!IsShowing) return;
            IsShowing = false;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                if (!IsShowing && PopupNavigation.Instance.PopupStack.Contains(page))
                    PopupNavigation.Instance.RemovePageAsync(page, false);
            });
        }

        public void Dispose() => Hide();

        internal void Cancel()
        {
            Hide();
            config.OnCancel?.Invoke();
        }

        class DialogPage : PopupPage
        {
            readonly ProgressDialog dialog;
            public readonly Label TitleLabel;

            public DialogPage(ProgressDialog dialog)
            {
                this.dialog = dialog;
                CloseWhenBackgroundIsClicked = false;
                TitleLabel = new Label { Text = dialog.config.Title, HorizontalTextAlignment = TextAlignment.Center };
                // IsDeterministic is never read, so every dialog shows a spinning indicator; in
                // Acr.UserDialogs a deterministic dialog shows its percent complete instead.
                var layout = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = dialog.config.MaskType == MaskType.None ? Color.Transparent : Color.Black,
                    Padding = 20,
                    Children = { new ActivityIndicator { IsRunning = true }, TitleLabel }
                };
                if (dialog.config.OnCancel != null)
                {
                    var cancel = new Button { Text = dialog.config.CancelText };
                    cancel.Clicked += (s, e) => dialog.Cancel();
                    layout.Children.Add(cancel);
                }
                Content = layout;
            }

            /// <summary>Back cancels a cancellable dialog; otherwise the dialog stays.</summary>
            protected override bool OnBackButtonPressed()
            {
                if (dialog.config.OnCancel != null) dialog.Cancel();
                return true;
            }

            protected override bool OnBackgroundClicked() => false;
        }
    }
}
