// Stand-in for the Rg.Plugins.Popup package: popup pages, the popup stack, their animation settings
// and the PushPopupAsync extension. The host shows PopupStack on top of the current page.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Animations.Base;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

// The app's XAML names the original assemblies (Rg.Plugins.Popup); these map those xmlns to this one.
[assembly: XmlnsDefinition("clr-namespace:Rg.Plugins.Popup.Pages;assembly=Rg.Plugins.Popup", "Rg.Plugins.Popup.Pages")]
[assembly: XmlnsDefinition("clr-namespace:Rg.Plugins.Popup.Animations;assembly=Rg.Plugins.Popup", "Rg.Plugins.Popup.Animations")]

namespace Rg.Plugins.Popup.Pages
{
    public class PopupPage : ContentPage
    {
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;

        public BaseAnimation Animation { get; set; }

        protected virtual bool OnBackgroundClicked() => CloseWhenBackgroundIsClicked;

        protected virtual Task OnAppearingAnimationBegin() => Task.CompletedTask;
        protected virtual Task OnAppearingAnimationEnd() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationBegin() => Task.CompletedTask;
        protected virtual Task OnDisappearingAnimationEnd() => Task.CompletedTask;

        // Called by the host when the user taps outside the popup's content.
        public Task SendBackgroundClick() =>
            OnBackgroundClicked() && CloseWhenBackgroundIsClicked ? PopupNavigation.Instance.RemovePageAsync(this) : Task.CompletedTask;

        internal async Task ShowAsync()
        {
            await OnAppearingAnimationBegin();
            ((IPageController)this).SendAppearing();
            await OnAppearingAnimationEnd();
        }

        internal async Task HideAsync()
        {
            await OnDisappearingAnimationBegin();
            ((IPageController)this).SendDisappearing();
            await OnDisappearingAnimationEnd();
        }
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

    public static class PopupNavigation
    {
        public static IPopupNavigation Instance { get; } = new PopupStackNavigation();

        // Headless: pages appear and leave at once, so animate changes nothing.
        private sealed class PopupStackNavigation : IPopupNavigation
        {
            private readonly List<PopupPage> _stack = new List<PopupPage>();

            public IReadOnlyList<PopupPage> PopupStack
            {
                get { lock (_stack) return _stack.ToArray(); }
            }

            public Task PushAsync(PopupPage page, bool animate = true)
            {
                lock (_stack)
                {
                    if (_stack.Contains(page))
                        throw new InvalidOperationException("The page is already in the popup stack.");
                    _stack.Add(page);
                }
                if (page.Parent == null && Application.Current != null)
                    page.Parent = (Element)Application.Current.MainPage ?? Application.Current;
                return page.ShowAsync();
            }

            public Task PopAsync(bool animate = true)
            {
                PopupPage top;
                lock (_stack)
                {
                    if (_stack.Count == 0)
                        throw new InvalidOperationException("No page in the popup stack.");
                    top = _stack[_stack.Count - 1];
                }
                return RemovePageAsync(top, animate);
            }

            public async Task PopAllAsync(bool animate = true)
            {
                PopupPage[] pages;
                // An empty stack just makes this task complete, while the package throws when
                // there is no popup to pop.
                lock (_stack)
                {
                    pages = _stack.ToArray();
                    _stack.Clear();
                }
                for (int i = pages.Length - 1; i >= 0; i--)
                    await pages[i].HideAsync();
            }

            public Task RemovePageAsync(PopupPage page, bool animate = true)
            {
                // A page that is not in the stack is ignored here and the task completes, while
                // the package throws when asked to remove a page that was never pushed or was
                // already removed.
                lock (_stack)
                    if (!_stack.Remove(page))
                        return Task.CompletedTask;
                return page.HideAsync();
            }
        }
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    public static class NavigationExtensions
    {
        public static Task PushPopupAsync(this INavigation navigation, PopupPage page, bool animate = true) =>
            PopupNavigation.Instance.PushAsync(page, animate);
    }
}

namespace Rg.Plugins.Popup.Enums
{
    public enum MoveAnimationOptions { Center, Left, Right, Top, Bottom }
}

namespace Rg.Plugins.Popup.Animations.Base
{
    // Settings only: the host draws no frames, so nothing is animated.
    public abstract class BaseAnimation
    {
        public uint DurationIn { get; set; } = 200;
        public uint DurationOut { get; set; } = 200;
        public Easing EasingIn { get; set; } = Easing.Linear;
        public Easing EasingOut { get; set; } = Easing.Linear;
        public bool HasBackgroundAnimation { get; set; } = true;
    }
}

namespace Rg.Plugins.Popup.Animations
{
    public class ScaleAnimation : BaseAnimation
    {
        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Center;
        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Center;
        public double ScaleIn { get; set; } = 0.8;
        public double ScaleOut { get; set; } = 0.8;
    }
}
