/*
 * Charts broker accumulation and distribution for one stock. A load runs when the entry is
 * completed, when the range picker changes, and on first appearance with the most recent stock
 * filled in. Each load turns the picked range into a start date that many days before today and
 * fetches the brokers once. It then builds all four chart models from that same result. Until the
 * first load succeeds, the plots hold empty models.
 */
using System;
using System.Linq;
using System.Threading;
using OxyPlot.Xamarin.Forms;
using POST.DataSources;
using POST.Models;
using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The sidebar's "Accum & Dist" page: the brokers' bought and sold volume of a stock over a
    /// range of days up to today (BrokerAccDistClient), as the top buyers, top sellers, net buyers
    /// and net sellers charts.
    /// </summary>
    public class BrokerAccDistPage : ContentPage
    {
        /// <summary>
        /// Days counts back from today; Today is 0, so start and end are the same date.
        /// </summary>
        private static readonly (string Name, int Days)[] Ranges = { ("Today", 0), ("1 Week", 7), ("1 Month", 30), ("3 Months", 91), ("1 Year", 365) };

        private readonly Entry entryStock = new Entry { Placeholder = "Stock" };
        private readonly Picker pickerRange = new Picker { Title = "Range", ItemsSource = Ranges.Select(r => r.Name).ToList(), SelectedIndex = 0 };
        private readonly PlotView plotTopBuyers = new PlotView { HeightRequest = 300, Model = BrokerAccDistChartModel.CreateTopBuyers_Null() };
        private readonly PlotView plotTopSellers = new PlotView { HeightRequest = 300, Model = BrokerAccDistChartModel.CreateTopSellers_Null() };
        private readonly PlotView plotNetBuyers = new PlotView { HeightRequest = 300, Model = BrokerAccDistChartModel.CreateTopNetBuyers_Null() };
        private readonly PlotView plotNetSellers = new PlotView { HeightRequest = 300, Model = BrokerAccDistChartModel.CreateTopNetSellers_Null() };

        public BrokerAccDistPage()
        {
            Title = "Accum & Dist";
            entryStock.Completed += (sender, e) => LoadAsync();
            pickerRange.SelectedIndexChanged += (sender, e) => LoadAsync();

            var choices = new Grid();
            choices.Children.Add(entryStock, 0, 0);
            choices.Children.Add(pickerRange, 1, 0);
            var plots = new StackLayout { Children = { choices, plotTopBuyers, plotTopSellers, plotNetBuyers, plotNetSellers } };
            Content = new ScrollView { Content = plots };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            if (string.IsNullOrWhiteSpace(entryStock.Text))
            {
                // The entry is filled only when it is empty, so coming back to the page keeps the
                // stock the user typed and does not reload it.
                entryStock.Text = Store.RecentStockIds.GetState().Last().Code;
                LoadAsync();
            }
        }

        private async void LoadAsync()
        {
            var stockCode = entryStock.Text?.Trim();
            if (string.IsNullOrEmpty(stockCode)) return;
            var end = DateTime.Today;
            // Example: 1 Week picked on the 15th gives a start on the 8th and an end on the 15th,
            // both sent as yyyy-MM-dd.
            var start = end.AddDays(-Ranges[pickerRange.SelectedIndex].Days);
            try
            {
                var brokers = await BrokerAccDistClient.Default.GetBrokerAccDistAsync(stockCode, start.ToString("yyyy-MM-dd"), end.ToString("yyyy-MM-dd"), CancellationToken.None);
                plotTopBuyers.Model = BrokerAccDistChartModel.CreateTopBuyers(brokers);
                plotTopSellers.Model = BrokerAccDistChartModel.CreateTopSellers(brokers);
                plotNetBuyers.Model = BrokerAccDistChartModel.CreateTopNetBuyers(brokers);
                plotNetSellers.Model = BrokerAccDistChartModel.CreateTopNetSellers(brokers);
            }
            catch (Exception)
            {
                // Any failure leaves the previous charts as they were and shows an alert instead.
                await DisplayAlert("Accum & Dist", "Can't load the data right now.", "OK");
            }
        }
    }
}
