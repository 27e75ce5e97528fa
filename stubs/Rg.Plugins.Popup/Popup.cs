// Stand-in for Rg.Plugins.Popup: popup pages kept on a stack of their own and shown on top of the app's
// page (the device prints the top popup; the platform makes their renderers, as the plugin adds them to the window), with the back-button rule the pages rely on (the text device has no background around a popup to tap).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>The popups are shown by the stack below; nothing needs setting up on the activity.</summary>
        public static void Init(Android.Content.Context context, Android.OS.Bundle bundle)
        {
        }

        /// <summary>
        /// The activity's back press: with a popup shown, the top popup gets it and is closed unless its
        /// OnBackButtonPressed returns true (handled); answers true. With none, runs backPressedHandler
        /// and answers false.
        /// </summary>
        public static bool SendBackPressed(Action backPressedHandler = null)
        {
            var stack = PopupNavigation.Instance.PopupStack;
            if (stack.Count > 0)
            {
                var top = stack[stack.Count - 1];
                if (!top.SendBackButtonPressed())
                    PopupNavigation.Instance.RemovePageAsync(top);
                return true;
            }
            backPressedHandler?.Invoke();
            return false;
        }
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Animations
{
    public interface IPopupAnimation
    {
    }

    /// <summary>How a popup scales in and out; the text screen has no frames to draw, so it is kept as set.</summary>
    public class ScaleAnimation : IPopupAnimation
    {
        public Rg.Plugins.Popup.Enums.MoveAnimationOptions PositionIn { get; set; }
        public Rg.Plugins.Popup.Enums.MoveAnimationOptions PositionOut { get; set; }
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>The code imports this namespace but calls none of its navigation extensions.</summary>
    public static class NavigationExtensions
    {
    }
}

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty IsAnimationEnabledProperty =
            BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(PopupPage), true);
        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage), null);
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public bool IsAnimationEnabled
        {
            get => (bool)GetValue(IsAnimationEnabledProperty);
            set => SetValue(IsAnimationEnabledProperty, value);
        }

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        /// <summary>Back pressed while this popup is on top: true keeps it open (handled), false closes it.</summary>
        protected override bool OnBackButtonPressed() => false;

        /// <summary>The area around the popup was tapped: true closes it.</summary>
        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        /// <summary>Called once the popup has been pushed and shown.</summary>
        protected virtual Task OnAppearingAnimationEndAsync() => Task.CompletedTask;

        internal Task AppearingAnimationEnd() => OnAppearingAnimationEndAsync();
    }
}

namespace Rg.Plugins.Popup.Services
{
    public interface IPopupNavigation
    {
        IReadOnlyList<PopupPage> PopupStack { get; }
        Task PushAsync(PopupPage page, bool animate = true);
        Task PopAsync(bool animate = true);
        Task PopAllAsync(bool animate = true);
        Task RemovePageAsync(PopupPage page, bool animate = true);
    }

    public class PopupNavigation : IPopupNavigation
    {
        static IPopupNavigation instance;
        public static IPopupNavigation Instance => instance ?? (instance = new PopupNavigation());

        readonly List<PopupPage> stack = new List<PopupPage>();

        /// <summary>The popups shown, bottom first; the last one is on top of everything.</summary>
        public IReadOnlyList<PopupPage> PopupStack => stack.ToList();

        public async Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (stack.Contains(page)) throw new InvalidOperationException("The page has already been pushed.");
            // Shown over the app, the popup takes the app's resources and styles as its pages do.
            page.Parent = Application.Current;
            stack.Add(page);
            AndroidStandIn.Screen.ShowOver(page);
            ((IPageController)page).SendAppearing();
            await page.AppearingAnimationEnd();
        }

        public Task PopAsync(bool animate = true)
        {
            if (stack.Count == 0) throw new IndexOutOfRangeException("No page in the popup stack.");
            return RemovePageAsync(stack[stack.Count - 1], animate);
        }

        /// <summary>Closes every popup, top first (with none shown there is nothing to do).</summary>
        public async Task PopAllAsync(bool animate = true)
        {
            while (stack.Count > 0)
                await RemovePageAsync(stack[stack.Count - 1], animate);
        }

        public Task RemovePageAsync(PopupPage page, bool animate = true)
        {
            if (page == null) throw new ArgumentNullException(nameof(page));
            if (!stack.Remove(page)) throw new InvalidOperationException("The page has not been pushed yet or has been removed already.");
            ((IPageController)page).SendDisappearing();
            AndroidStandIn.Screen.RemoveOver(page);
            page.Parent = null;
            return Task.CompletedTask;
        }
    }
}
