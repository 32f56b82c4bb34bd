/*
 * Shows a candlestick chart for one stock, fed by a data-feed client of the page's own while it is
 * visible. On appearing, the page chooses the stock: the one already set, or else the last recent
 * one. It then syncs the entry and the mode picker, subscribes the chart to Store.StockChart and
 * calls Load. Load resets the store's chart for the time unit and restarts the client, whose
 * request reads StockId and TimeUnit at connect time. Disappearing stops the client and disposes
 * the subscription.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using POST.Controls;
using POST.DataSources;
using POST.DataSources.DataFeedMessages;
using POST.DataSources.DataFeedRequests;
using POST.Models;
using POST.Views.StockViews;
using Xamarin.Forms;

namespace POST.Pages.StockPages
{
    /// <summary>
    /// The sidebar's "Chart" page: the candlestick chart (Store.StockChart, from the feed) of the
    /// stock typed, the one the stock page passes in StockId, or else the most recent stock, by
    /// time unit and chart mode.
    /// </summary>
    public class TechnicalChartPage : ContentPage
    {
        private readonly Entry entryStock = new Entry { Placeholder = "Stock" };
        private readonly Picker pickerTimeUnit = new Picker { Title = "Time unit", ItemsSource = Enum.GetNames(typeof(StockChartTimeUnit)), SelectedIndex = 0 };
        private readonly Picker pickerChartMode = new Picker { Title = "Chart mode", ItemsSource = Enum.GetNames(typeof(ChartMode)) };
        private readonly CandlestickChart chart = new CandlestickChart { Padding = new Thickness(0, 10, 40, 15) };
        private readonly DataFeedClientStateManager<object> _clientStateManager;
        private readonly ICollection<IDisposable> _observers = new List<IDisposable>();

        public StockId? StockId { get; set; }

        /// <summary>
        /// The cast treats the picker index as the enum value, so it holds only while the enum's
        /// values run 0, 1, 2… in the order Enum.GetNames lists them.
        /// </summary>
        private StockChartTimeUnit TimeUnit => (StockChartTimeUnit)pickerTimeUnit.SelectedIndex;

        public TechnicalChartPage()
        {
            Title = "Chart";
            entryStock.Completed += (sender, e) =>
            {
                // A typed code is trimmed and upper-cased, e.g. " abc " becomes "ABC", and is
                // always taken on the RG market.
                StockId = new StockId(entryStock.Text.Trim().ToUpperInvariant(), MarketType.RG);
                Load();
            };
            pickerTimeUnit.SelectedIndexChanged += (sender, e) => Load();
            // Chart mode only updates the shared store and does not reload; OnAppearing sets the
            // picker back from the store.
            pickerChartMode.SelectedIndexChanged += (sender, e) => Store.ChartMode.SetChartMode((ChartMode)pickerChartMode.SelectedIndex);

            var choices = new Grid();
            choices.Children.Add(entryStock, 0, 0);
            choices.Children.Add(pickerTimeUnit, 1, 0);
            choices.Children.Add(pickerChartMode, 2, 0);
            var grid = new Grid { RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition() } };
            grid.Children.Add(choices, 0, 0);
            grid.Children.Add(chart, 0, 1);
            Content = grid;

            // Each connection asks for the current stock's bars in the current time unit.
            _clientStateManager = new DataFeedClientStateManager<object>(new object(), _ => StockViewClient.Create(
                () => new[] { new StockChartInitRequest(StockId.Value, TimeUnit) },
                message =>
                {
                    if (message is StockChartMessage m) Store.StockChart.Dispatch(m);
                }));
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // A stock passed in or typed earlier is kept; otherwise the last entry of the recent
            // list is used.
            StockId = StockId ?? Store.RecentStockIds.GetState().Last();
            entryStock.Text = StockId.Value.Code;
            pickerChartMode.SelectedIndex = (int)Store.ChartMode.GetState();
            // Each appearance adds one subscription, and OnDisappearing disposes them all.
            _observers.Add(Store.StockChart.Subscribe(state => chart.StockChart = state.Item2));
            Load();
        }

        protected override void OnDisappearing()
        {
            // Stopping the client first means no more feed messages reach the store once the page
            // has gone.
            _clientStateManager.StopClient();
            foreach (var observer in _observers)
                observer.Dispose();
            _observers.Clear();
            base.OnDisappearing();
        }

        /// <summary>
        /// Starts a new chart for the stock and time unit and reconnects, so no bars of the one
        /// before can arrive.
        /// </summary>
        private void Load()
        {
            // Nothing loads until a stock is known.
            if (StockId == null) return;
            Store.StockChart.SetTimeUnitAndClearChartIfStockCodeDoesntMatch(TimeUnit, StockId.Value.Code);
            chart.TimeUnit = TimeUnit;
            chart.Stock = Store.StockById.GetState().TryGetValue(StockId.Value, out var stock) ? stock : null;
            // Stopping and then starting gives a new connection, so its Connected handler sends
            // the request for the stock and unit now chosen.
            _clientStateManager.StopClient();
            _clientStateManager.StartClient();
        }
    }
}
