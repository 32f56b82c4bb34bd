/*
 * Shows the composite index figures, its intraday chart and the market movers in a three-row grid.
 * On appearing, the page subscribes to the COMPOSITE entry of Store.IndexByCode, which becomes
 * both the header labels' binding context and the chart's index. It also subscribes to
 * Store.CompositeChart, then loads today's chart and subscribes to the feed's composite chart.
 * Disappearing undoes each step: it unsubscribes from the feed, tells the movers view, and
 * disposes the store subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading;
using POST.Controls;
using POST.DataSources;
using POST.Models;
using POST.Views.MarketViews;
using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The sidebar's "Market" page: the composite index (Store.IndexByCode) and its intraday chart
    /// (Store.CompositeChart, from IntradayCompositeChartClient and the feed) over the market movers.
    /// </summary>
    public class MarketPage : ContentPage
    {
        private readonly CompositeChart compositeChart = new CompositeChart { HeightRequest = 200, Padding = new Thickness(0, 10, 40, 15) };
        private readonly MarketMoversView marketMoversView = new MarketMoversView();
        private readonly ICollection<IDisposable> _observers = new List<IDisposable>();

        public MarketPage()
        {
            Title = "Market";
            // Switches the movers between the simple and the detailed rows.
            ToolbarItems.Add(new ToolbarItem("View", null, () =>
                Store.MarketMoversViewMode.SetViewMode(Store.MarketMoversViewMode.GetState() == ViewMode.List ? ViewMode.Grid : ViewMode.List)));

            var composite = new StackLayout { Orientation = StackOrientation.Horizontal, Margin = new Thickness(10, 5) };
            composite.Children.Add(new Label { Text = "COMPOSITE", TextColor = Color.White, FontAttributes = FontAttributes.Bold });
            composite.Children.Add(BoundLabel("OHLC.Close", "{0:N3}"));
            composite.Children.Add(BoundLabel(nameof(Index.Change), "{0:+#,##0.000;-#,##0.000;0.000}"));
            // Example: a change of 12.5 shows as +12.500 and a percent of -0.42 as (-0.42%); the
            // escaped % is a literal sign, not the multiply-by-100 specifier.
            composite.Children.Add(BoundLabel(nameof(Index.ChangePercent), "({0:+0.00\\%;-0.00\\%;0.00\\%})"));

            // The first two rows size to their content, and the last, a star row, gives the movers
            // the remaining height.
            var grid = new Grid
            {
                RowSpacing = 0,
                RowDefinitions = { new RowDefinition { Height = GridLength.Auto }, new RowDefinition { Height = GridLength.Auto }, new RowDefinition() }
            };
            grid.Children.Add(composite, 0, 0);
            grid.Children.Add(compositeChart, 0, 1);
            grid.Children.Add(marketMoversView, 0, 2);
            Content = grid;
        }

        private static Label BoundLabel(string path, string format)
        {
            // Text binds to the given path with its format, and every header label shares the
            // index's ChangeForeground colour.
            var label = new Label();
            label.SetBinding(Label.TextProperty, path, stringFormat: format);
            label.SetBinding(Label.TextColorProperty, nameof(Index.ChangeForeground));
            return label;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // A missing COMPOSITE entry yields null, which clears both the labels' context and the
            // chart's index.
            _observers.Add(Store.IndexByCode
                .Select(indexByCode => indexByCode.TryGetValue("COMPOSITE", out var index) ? index : null)
                .Subscribe(index => BindingContext = compositeChart.Index = index));
            _observers.Add(Store.CompositeChart.Subscribe(chart => compositeChart.IndexChart = chart));
            marketMoversView.OnAppearing();

            // Today's minutes first, then the feed's bars (with volumes) and its live updates.
            try
            {
                // A null result or any exception skips the store update; the feed subscription
                // below runs either way.
                var data = await IntradayCompositeChartClient.Default.GetIntradayIndexChartAsync(CancellationToken.None);
                if (data != null) Store.CompositeChart.UpdateWithIntradayIndexChartData(data);
            }
            catch (Exception)
            {
            }
            await DataFeedClient.StateManager.Current.SubscribeCompositeChartAsync();
        }

        protected override void OnDisappearing()
        {
            DataFeedClient.StateManager.Current.UnsubscribeCompositeChartAsync();
            marketMoversView.OnDisappearing();
            foreach (var observer in _observers)
                observer.Dispose();
            _observers.Clear();
            base.OnDisappearing();
        }
    }
}
