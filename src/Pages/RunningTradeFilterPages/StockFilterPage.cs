/*
 * Shows and edits the stocks of the one filter group named at construction. Two lists share the
 * page: lstStock lists the group's stocks from a store subscription held while the page is shown,
 * and lstSearch, refilled from Store.StockById on every keystroke, replaces it whenever the search
 * text is not blank. Both list cells receive the group name so each row can act on that group.
 */
using System;
using System.Linq;
using POST.Models;
using POST.ViewCells.RunningTradeFilter;
using Xamarin.Forms;

namespace POST.Pages.RunningTradeFilterPages
{
    /// <summary>
    /// One filter group's stocks, each removable; typing in the search entry lists matching stocks
    /// instead, and a tap adds or removes one (RunningTradeStockFilterSearchingCell).
    /// </summary>
    public class StockFilterPage : ContentPage
    {
        /// <summary>
        /// Key into the store's groups, also handed to every cell.
        /// </summary>
        private readonly string _groupName;
        private readonly Entry entrySearchStock = new Entry { StyleId = "entrySearchStock", Placeholder = "Search stock" };
        private readonly ListView lstStock;
        private readonly ListView lstSearch;
        private IDisposable _observer;

        public StockFilterPage(string groupName)
        {
            _groupName = groupName;
            BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"];
            entrySearchStock.TextColor = (Color)Application.Current.Resources["FieldValueDefaultColor"];
            lstStock = new ListView { StyleId = "lstStock", HasUnevenRows = true, ItemTemplate = new DataTemplate(() => new RunningTradeStockFilterCell(groupName)) };
            // Starts hidden, because the search text is empty.
            lstSearch = new ListView { StyleId = "lstSearch", HasUnevenRows = true, IsVisible = false, ItemTemplate = new DataTemplate(() => new RunningTradeStockFilterSearchingCell(groupName)) };
            entrySearchStock.TextChanged += (sender, e) => Search(e.NewTextValue);

            Content = new StackLayout { Padding = new Thickness(5), Children = { entrySearchStock, lstStock, lstSearch } };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Each code in the group is looked up as a regular-market (RG) stock id, and codes
            // with no entry in Store.StockById are dropped. If the group no longer exists, the
            // list gets a null source and shows nothing.
            _observer = Store.CustomRunningTradeFilterStockIdsStore.Subscribe(groups =>
                lstStock.ItemsSource = groups.TryGetValue(_groupName, out var stockCodes)
                    ? stockCodes.Select(code => Store.StockById.GetState().TryGetValue(new StockId(code, MarketType.RG), out var stock) ? stock : null).Where(stock => stock != null).ToList()
                    : null);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _observer?.Dispose();
        }

        private void Search(string text)
        {
            text = text?.Trim() ?? string.Empty;
            // Whitespace-only text counts as empty, so clearing the entry brings the group list
            // back.
            lstSearch.IsVisible = text.Length > 0;
            lstStock.IsVisible = !lstSearch.IsVisible;
            // Only RG stocks match, on either a code that starts with the text or a name that
            // contains it, ignoring case. For example, "ba" matches code "BACA" and any name
            // containing "Bank". Results are sorted by code. The length test keeps the hidden list
            // empty when there is no text.
            lstSearch.ItemsSource = Store.StockById.GetState().Values
                .Where(stock => text.Length > 0 && stock.Id.MarketType == MarketType.RG && (stock.Id.Code.StartsWith(text, StringComparison.OrdinalIgnoreCase) || (stock.Name ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0))
                .OrderBy(stock => stock.Id.Code).ToList();
        }
    }
}
