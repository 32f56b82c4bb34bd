/*
 * Shows three tabs of market lists, each fed by a store observable that is subscribed only while
 * the page is visible. The page's own feed client asks for regional index and currency data and
 * dispatches each message into Store.RegionalIndexByCode or Store.CurrencyByCode; the plain
 * indices come from Store.IndexByCode. The two index lists are re-sorted whenever either the data
 * or the stored sort key changes, while currencies are always ordered by code. OnAppearing
 * subscribes and starts the client, and OnDisappearing stops it and disposes the subscriptions, so
 * the two must stay paired.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using POST.DataSources;
using POST.DataSources.DataFeedMessages;
using POST.DataSources.DataFeedRequests;
using POST.Dialogs;
using POST.Models;
using POST.ViewCells;
using POST.Views.StockViews;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The sidebar's "Indices & Currencies" page: the indices (Store.IndexByCode, from the feed's
    /// index quotes), the regional indices and the currencies (from this page's own feed client),
    /// each index list in its store's sort order; a currency opens the calculator.
    /// </summary>
    public class IndicesAndCurrenciesPage : TabbedPage
    {
        private readonly ListView listIndices = new ListView { ItemTemplate = new DataTemplate(typeof(CompactIndexCell)), RowHeight = 42 };
        private readonly ListView listRegionalIndices = new ListView { ItemTemplate = new DataTemplate(typeof(CompactIndexCell)), RowHeight = 42 };
        private readonly ListView listCurrencies = new ListView { ItemTemplate = new DataTemplate(typeof(CurrencyCell)), RowHeight = 70 };
        /// <summary>
        /// Holds the factory for the page's feed client, which is started and stopped along with
        /// the page's visibility.
        /// </summary>
        private readonly DataFeedClientStateManager<object> _clientStateManager;
        /// <summary>
        /// Subscriptions made in OnAppearing; clearing them in OnDisappearing keeps the next
        /// appearance from adding a second set.
        /// </summary>
        private readonly ICollection<IDisposable> _observers = new List<IDisposable>();

        public IndicesAndCurrenciesPage()
        {
            Title = "Indices & Currencies";
            Children.Add(Tab("Indices", listIndices, key => Store.IndicesSortKey.SortBy(key)));
            Children.Add(Tab("Regional", listRegionalIndices, key => Store.RegionalIndicesSortKey.SortBy(key)));
            Children.Add(Tab("Currencies", listCurrencies, null));
            listCurrencies.ItemTapped += async (sender, e) =>
            {
                var currency = (Currency)e.Item;
                await PopupNavigation.Instance.PushAsync(new CurrCalculatorDialog(currency.NumeratorCode, currency.DenominatorCode));
            };

            _clientStateManager = new DataFeedClientStateManager<object>(new object(), _ => StockViewClient.Create(
                () => new DataFeedRequestBase[] { new RegionalIndexInitRequest(), new CurrencyInitRequest() },
                message =>
                {
                    // Any other message type is ignored.
                    switch (message)
                    {
                        case RegionalIndexMessage m:
                            Store.RegionalIndexByCode.Dispatch(m);
                            break;
                        case CurrencyMessage m:
                            Store.CurrencyByCode.Dispatch(m);
                            break;
                    }
                }));
        }

        /// <summary>
        /// A tab with the list; where sortBy is given, its "Sort" item asks for the sort key.
        /// </summary>
        private ContentPage Tab(string title, ListView list, Action<SortKey> sortBy)
        {
            var page = new ContentPage { Title = title, Content = list };
            if (sortBy != null)
                page.ToolbarItems.Add(new ToolbarItem("Sort", null, async () =>
                {
                    // Cancel returns a string that is not a SortKey name, so TryParse fails and
                    // the current order stays.
                    var key = await DisplayActionSheet("Sort by", "Cancel", null, Enum.GetNames(typeof(SortKey)));
                    if (Enum.TryParse(key, out SortKey sortKey))
                        sortBy(sortKey);
                }));
            return page;
        }

        /// <summary>
        /// The Code key sorts ascending by code; any other key sorts descending by the figure, so
        /// under Change +2.1 comes before -0.5, and null figures end up last.
        /// </summary>
        private static List<T> Sort<T>(IEnumerable<T> items, SortKey key, Func<T, string> code, Func<T, decimal?> figure) =>
            key == SortKey.Code ? items.OrderBy(code).ToList() : items.OrderByDescending(figure).ToList();

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // CombineLatest emits once both sources have a value and again on each change of
            // either, so picking a new key re-sorts without new data. Last sorts by the close,
            // Change by the change, and any other non-Code key by the percent.
            _observers.Add(Store.IndexByCode.CombineLatest(Store.IndicesSortKey, (indexByCode, key) =>
                    Sort(indexByCode.Values, key, index => index.Code,
                        index => key == SortKey.Last ? index.OHLC.Close : key == SortKey.Change ? index.Change : index.ChangePercent))
                .Subscribe(indices => listIndices.ItemsSource = indices));
            _observers.Add(Store.RegionalIndexByCode.CombineLatest(Store.RegionalIndicesSortKey, (regionalIndexByCode, key) =>
                    Sort(regionalIndexByCode.Values, key, index => index.Code,
                        index => key == SortKey.Last ? index.OHLC.Close : key == SortKey.Change ? index.Change : index.ChangePercent))
                .Subscribe(indices => listRegionalIndices.ItemsSource = indices));
            _observers.Add(Store.CurrencyByCode.Subscribe(currencyByCode => listCurrencies.ItemsSource = currencyByCode.Values.OrderBy(currency => currency.Code).ToList()));
            _clientStateManager.StartClient();
        }

        protected override void OnDisappearing()
        {
            _clientStateManager.StopClient();
            foreach (var observer in _observers)
                observer.Dispose();
            _observers.Clear();
            base.OnDisappearing();
        }
    }
}
