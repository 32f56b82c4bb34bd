/*
 * Lets the user rename a running-trade filter group. Cancel closes the popup, and Save checks the
 * trimmed text against the filter store before calling RenameGroup.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace POST.Dialogs
{
    /// <summary>
    /// Renames a running-trade filter group (FilterGroupCell's edit button).
    /// </summary>
    public class RenameFilterGroupDialog : PopupPage
    {
        private readonly string _groupName;
        private readonly Entry entryNewName;

        public RenameFilterGroupDialog(string groupName)
        {
            _groupName = groupName;
            // The entry starts with the current name, so saving without editing closes the popup
            // with no rename.
            entryNewName = new Entry { StyleId = "entryNewName", Text = groupName, TextColor = (Color)Application.Current.Resources["FieldValueDefaultColor"] };
            var btnCancel = new Button { StyleId = "btnCancel", Text = "Cancel", TextColor = (Color)Application.Current.Resources["AccentColor"], BackgroundColor = Color.Transparent };
            var btnSave = new Button { StyleId = "btnSave", Text = "Save", TextColor = (Color)Application.Current.Resources["AccentColor"], BackgroundColor = Color.Transparent };
            btnCancel.Clicked += async (sender, e) => await PopupNavigation.Instance.RemovePageAsync(this);
            btnSave.Clicked += SaveButton_Clicked;

            Content = new StackLayout
            {
                BackgroundColor = (Color)Application.Current.Resources["LoginPageDialogBackgroundColor"],
                WidthRequest = 250,
                Padding = new Thickness(10),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                Children =
                {
                    new Label { Text = "Rename Group", TextColor = (Color)Application.Current.Resources["FieldValueDefaultColor"], HorizontalOptions = LayoutOptions.Center },
                    entryNewName,
                    new StackLayout { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.End, Children = { btnCancel, btnSave } }
                }
            };
        }

        private async void SaveButton_Clicked(object sender, EventArgs e)
        {
            // Trimming happens before the comparison, so "Group A " saved for "Group A" counts as
            // unchanged and just closes the popup.
            string newName = entryNewName.Text?.Trim();
            if (newName != _groupName)
            {
                // An empty or null name, or one for which isAnyGroup returns true, shows an alert
                // and returns, leaving the popup open for another try.
                if (string.IsNullOrEmpty(newName) || Store.CustomRunningTradeFilterStockIdsStore.GetState().isAnyGroup(newName))
                {
                    await Application.Current.MainPage.DisplayAlert("Error", string.IsNullOrEmpty(newName) ? "Group name is required." : $"{newName} already exists.", "Ok");
                    return;
                }
                // Reached only when the name has changed and passed both checks.
                Store.CustomRunningTradeFilterStockIdsStore.RenameGroup(_groupName, newName);
            }
            await PopupNavigation.Instance.RemovePageAsync(this);
        }
    }
}
