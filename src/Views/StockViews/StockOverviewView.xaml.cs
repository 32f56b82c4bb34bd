/*
 * Shows the current stock's quote figures in a grid built in code, its chart, and a child
 * OrderBook view to which SetStock, OnAppearing and OnDisappearing are passed on. A feed client of
 * the view's own asks for minute chart data and dispatches the chart messages to Store.StockChart.
 * While the view is shown, the figures and the chart's stock follow Store.StockById.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reactive.Linq;
using POST.Converters;
using POST.DataSources;
using POST.DataSources.DataFeedMessages;
using POST.DataSources.DataFeedRequests;
using POST.Models;
using POST.Pages.StockPages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Views.StockViews
{
    /// <summary>
    /// The stock's quote figures, its intraday chart (Store.StockChart, from the feed) and its live
    /// order book.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockOverviewView : ContentView, IContentView_Stock
    {
        /// <summary>
        /// Each entry pairs a title with how its text is read from a stock, and a missing value
        /// shows as a dash; a stock with no OHLC, for example, shows Open, High and Low as dashes.
        /// </summary>
        private static readonly (string Title, Func<Stock, string> Text)[] Figures =
        {
            ("Open", s => N0(s.OHLC?.Open)), ("High", s => N0(s.OHLC?.High)), ("Low", s => N0(s.OHLC?.Low)),
            ("Prev", s => N0(s.Previous)), ("Vol", s => Short(s.Magnitudes?.Volume.Value)), ("Val", s => Short(s.Magnitudes?.Value)),
            ("Freq", s => N0(s.Magnitudes?.Frequency)), ("Bid", s => N0(s.BestBidPrice)), ("Offer", s => N0(s.BestOfferPrice)),
        };

        /// <summary>
        /// For example, 12345.6 gives 12,346 in an English culture, since N0 rounds to a whole
        /// number and groups thousands by the current culture.
        /// </summary>
        private static string N0(decimal? value) => value?.ToString("N0") ?? "-";

        private static string Short(decimal? value) =>
            value is decimal d ? (string)new OrderOfMagnitudeConverter().Convert(d, typeof(string), null, CultureInfo.CurrentCulture) : "-";

        private readonly Label[] _figureLabels = new Label[Figures.Length];
        private readonly DataFeedClientStateManager<object> _clientStateManager;
        private readonly ICollection<IDisposable> _observers = new List<IDisposable>();

        public StockId? StockId { get; private set; }

        public StockOverviewView()
        {
            InitializeComponent();
            for (var i = 0; i < Figures.Length; i++)
            {
                // Figure i goes to row i / 3, with its title in column i % 3 * 2 and its value one
                // column to the right; Vol (i = 4) lands in row 1, columns 2 and 3.
                FiguresGrid.Children.Add(new Label { Text = Figures[i].Title, FontSize = 12, TextColor = (Color)Application.Current.Resources["AccentColor"] }, i % 3 * 2, i / 3);
                FiguresGrid.Children.Add(_figureLabels[i] = new Label { FontSize = 12, TextColor = Color.White, HorizontalTextAlignment = TextAlignment.End }, i % 3 * 2 + 1, i / 3);
            }
            // The dispatcher slot holds a plain object, since chart messages go straight to the
            // store.
            _clientStateManager = new DataFeedClientStateManager<object>(new object(), _ => StockViewClient.Create(
                () => StockId == null ? new DataFeedRequestBase[0] : new[] { new StockChartInitRequest(StockId.Value, StockChartTimeUnit.Minute) },
                message =>
                {
                    if (message is StockChartMessage m) Store.StockChart.Dispatch(m);
                }));
        }

        public void SetStock(StockId? stockId)
        {
            StockId = stockId;
            OrderBook.SetStock(stockId);
        }

        public void OnAppearing()
        {
            // The child order book is told to appear before the stock check, so it appears even
            // with no stock set.
            OrderBook.OnAppearing();
            if (StockId == null) return;
            Store.StockChart.SetTimeUnitAndClearChartIfStockCodeDoesntMatch(StockChartTimeUnit.Minute, StockId.Value.Code);
            _observers.Add(Store.StockChart.Subscribe(state => Chart.StockChart = state.Item2));
            _observers.Add(Store.StockById
                .Select(stockById => stockById.TryGetValue(StockId.Value, out var stock) ? stock : null)
                .Where(stock => stock != null)
                .Subscribe(stock =>
                {
                    Chart.Stock = stock;
                    for (var i = 0; i < Figures.Length; i++)
                        _figureLabels[i].Text = Figures[i].Text(stock);
                }));
            _clientStateManager.StartClient();
        }

        public void OnDisappearing()
        {
            OrderBook.OnDisappearing();
            _clientStateManager.StopClient();
            foreach (var observer in _observers)
                observer.Dispose();
            _observers.Clear();
        }

        public void ChartModeButton_Clicked(object sender, EventArgs e)
        {
            // Line turns into Candlestick, and any other mode turns into Line.
            Store.ChartMode.SetChartMode(Store.ChartMode.GetState() == ChartMode.Line ? ChartMode.Candlestick : ChartMode.Line);
        }

        public async void TechnicalChartButton_Clicked(object sender, EventArgs e)
        {
            await MainPage.NavigationPage.PushAsync(new TechnicalChartPage { StockId = StockId });
        }
    }
}
