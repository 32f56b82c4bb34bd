/*
 * Shows a dismissable session-expired popup; its OK button clears the whole popup stack and then
 * calls MainPage.ShowLogin, while tapping the background only closes this dialog.
 */
using System;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SessionExpiredDialog : PopupPage
    {
        
        public SessionExpiredDialog()
        {
            InitializeComponent();
            // Tapping outside dismisses the popup without calling ShowLogin.
            this.CloseWhenBackgroundIsClicked = true;
        }

        protected override Task OnAppearingAnimationEnd()
        {
            // Runs after the appear animation and takes the content to half opacity over 250 ms.
            return Content.FadeTo(0.5d, length: 250u, Easing.Linear);
        }

        protected override Task OnDisappearingAnimationBegin()
        {
            // Restores full opacity before the disappear animation.
            return Content.FadeTo(1d, length: 250u, Easing.Linear);
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// Async void, so it returns to its caller at the first await and cannot be awaited.
        /// </summary>
        private async void CloseAllPopup() 
        {
            switch (PopupNavigation.Instance.PopupStack)
            {
                // A null stack or an empty one leaves PopAllAsync uncalled.
                case null:
                    break;
                case var _ when PopupNavigation.Instance.PopupStack.Count > 0:
                    await PopupNavigation.Instance.PopAllAsync();
                    break;
            } 
        }

        async void btnOk_Clicked(object sender, EventArgs e)
        {
            // Closes every open popup, this dialog included, and returns to the login page.
            CloseAllPopup();
            // Runs while PopAllAsync may still be closing popups.
            MainPage.ShowLogin();
        }
    }
}
