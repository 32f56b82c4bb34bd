/*
 * Lets the user add named filter groups for the running trade and lists the existing ones. The
 * list is fed by a subscription to Store.CustomRunningTradeFilterStockIdsStore, taken on appearing
 * and disposed on disappearing. Adding goes through the store, and the new name reaches the list
 * through that subscription rather than by editing the list directly.
 */
using System;
using System.Linq;
using POST.ViewCells.RunningTradeFilter;
using Xamarin.Forms;

namespace POST.Pages.RunningTradeFilterPages
{
    /// <summary>
    /// The running trade's filter groups, opened by its edit button: a new group is named here,
    /// each row opens, renames or removes its group (FilterGroupCell).
    /// </summary>
    public class FilterGroupPage : ContentPage
    {
        private readonly Entry entryGroupName = new Entry { StyleId = "entryGroupName", Placeholder = "New group name", HorizontalOptions = LayoutOptions.FillAndExpand };
        /// <summary>
        /// FilterGroupCell rows receive group names as strings, since the source is the store's key
        /// list.
        /// </summary>
        private readonly ListView lstGroup = new ListView { StyleId = "lstGroup", HasUnevenRows = true, ItemTemplate = new DataTemplate(typeof(FilterGroupCell)) };
        /// <summary>
        /// Set in OnAppearing and disposed in OnDisappearing.
        /// </summary>
        private IDisposable _observer;

        public FilterGroupPage()
        {
            Title = "Filter Groups";
            BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"];
            entryGroupName.TextColor = (Color)Application.Current.Resources["FieldValueDefaultColor"];

            var btnAddGroup = new Button { StyleId = "btnAddGroup", Text = "Add", TextColor = (Color)Application.Current.Resources["AccentColor"], BackgroundColor = Color.Transparent };
            btnAddGroup.Clicked += AddGroupButton_Clicked;

            Content = new StackLayout
            {
                Padding = new Thickness(5),
                Children = { new StackLayout { Orientation = StackOrientation.Horizontal, Children = { entryGroupName, btnAddGroup } }, lstGroup }
            };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The store changes its groups in place, so each change lists the names anew.
            _observer = Store.CustomRunningTradeFilterStockIdsStore.Subscribe(groups => lstGroup.ItemsSource = groups.Keys.ToList());
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Ends the list updates while the page is hidden.
            _observer?.Dispose();
        }

        private async void AddGroupButton_Clicked(object sender, EventArgs e)
        {
            // Trimming makes a blank entry count as empty and stores " Banks " as "Banks".
            string groupName = entryGroupName.Text?.Trim();
            // An empty name, or one the store already reports through isAnyGroup, is refused with
            // an alert, and the entry keeps its text so it can be corrected.
            if (string.IsNullOrEmpty(groupName) || Store.CustomRunningTradeFilterStockIdsStore.GetState().isAnyGroup(groupName))
            {
                await DisplayAlert("Error", string.IsNullOrEmpty(groupName) ? "Group name is required." : $"{groupName} already exists.", "Ok");
                return;
            }

            // The list is not touched here; the store's change reaches it through the
            // subscription.
            Store.CustomRunningTradeFilterStockIdsStore.AddGroup(groupName);
            // Cleared only after a successful add.
            entryGroupName.Text = string.Empty;
        }
    }
}
