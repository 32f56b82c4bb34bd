using System;
using System.Linq;
using POST.Models;
using POST.Views.StockViews;
using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// Finds stocks by code or name. For "StockPage" the chosen stock is shown on StockPage; for
    /// "BuyButton" and "SellButton" the order dialog opens for it (the callers check the account).
    /// </summary>
    public class StockSearchPage : ContentPage
    {
        private readonly string _caller;
        private readonly Entry SearchEntry = new Entry { Placeholder = "Stock code or name" };
        private readonly ListView StockListView = new ListView { ItemTemplate = new DataTemplate(typeof(TextCell)) };

        public StockSearchPage(string caller)
        {
            _caller = caller;
            Title = "Search Stock";
            BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"];
            StockListView.ItemTemplate.SetBinding(TextCell.TextProperty, "Id.Code");
            StockListView.ItemTemplate.SetBinding(TextCell.DetailProperty, "Name");
            SearchEntry.TextChanged += (sender, e) => Search(e.NewTextValue);
            StockListView.ItemTapped += StockListView_ItemTapped;
            Content = new StackLayout { Children = { SearchEntry, StockListView } };
            Search("");
        }

        /// <summary>
        /// Codes starting with the text come first, then names holding it.
        /// </summary>
        private void Search(string text)
        {
            text = text?.Trim() ?? "";
            StockListView.ItemsSource = Store.StockById.GetState().Values
                .Where(stock => stock.Id.MarketType == MarketType.RG)
                .Where(stock => stock.Id.Code.StartsWith(text, StringComparison.OrdinalIgnoreCase) ||
                                (stock.Name ?? "").IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                .OrderBy(stock => !stock.Id.Code.StartsWith(text, StringComparison.OrdinalIgnoreCase))
                .ThenBy(stock => stock.Id.Code)
                .ToList();
        }

        private async void StockListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            var stockId = ((Stock)e.Item).Id;
            if (_caller == "StockPage")
            {
                Store.CurrentDisplayStockStore.SetStock(stockId);
                Store.RecentStockIds.AddStock(stockId);
            }
            if (_caller == "BuyButton" || _caller == "SellButton")
            {
                // The dialog opens once the page below has appeared again, as its OnAppearing may close popups.
                var below = Navigation.NavigationStack[Navigation.NavigationStack.Count - 2];
                void OpenOrderDialog(object s, EventArgs a)
                {
                    below.Appearing -= OpenOrderDialog;
                    OrderBookView.OpenOrderDialog(below.Navigation, _caller == "BuyButton" ? OrderAction.Buy : OrderAction.Sell, stockId, null);
                }
                below.Appearing += OpenOrderDialog;
            }
            await Navigation.PopAsync();
        }
    }
}
