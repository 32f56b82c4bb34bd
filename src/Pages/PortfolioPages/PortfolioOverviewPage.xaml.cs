/*
 * Shows a brokerage account's overview figures and a sortable holdings grid for whichever account
 * the session store currently holds. The constructor builds the grid's header row, and each
 * header's tap handler sets the shared sort state (sortColumn, columnSort and the sort signs)
 * before redrawing. While the page is visible, a subscription to the session store reloads the
 * page on each change. RefreshPageAsync fetches the overview and then the holdings, wraps them in
 * a ViewModel set as BindingContext, and calls UpdateDataGrid, which rebuilds every row below the
 * header from that ViewModel in the current sort order.
 */
using POST.Constants;
using POST.Controls;
using POST.DataSources;
using POST.DataSources.AthenaMessages.Responses;
using POST.Extensions;
using POST.Models;
using POST.Services;
using POST.Stores;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Pages.PortfolioPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PortfolioOverviewPage : ContentPage
    {
        /// <summary>
        /// The holdings grid's columns: header, sort key and cell text.
        /// </summary>
        private static readonly (string Title, Func<PortfolioStock, object> Key, Func<PortfolioStock, string> Text)[] columns =
        {
            ("Stock", ps => ps.StockCode, ps => ps.StockCode),
            ("Lot", ps => ps.VolumeLot, ps => ps.VolumeLot.ToString("N0")),
            ("Avail", ps => ps.AvailableVolumeLot, ps => ps.AvailableVolumeLot.ToString("N0")),
            ("Avg", ps => ps.AveragePrice, ps => ps.AveragePrice.ToString("N0")),
            ("Last", ps => ps.LastPrice, ps => ps.LastPrice.ToString("N0")),
            ("Gain/Loss", ps => ps.GainLoss, ps => ps.GainLoss.ToString("N0"))
        };
        /// <summary>
        /// One sort sign per column, in the same order as columns, so a tap can reset every
        /// header's sign before marking the tapped one.
        /// </summary>
        private List<GridSortSign> lstGridSortSign = new List<GridSortSign>();
        private ColumnSort columnSort;
        /// <summary>
        /// -1 means no column has been chosen yet, and UpdateDataGrid then keeps the rows in the
        /// order they were fetched.
        /// </summary>
        private int sortColumn = -1;
        /// <summary>
        /// Held from OnAppearing until OnDisappearing, so reloads only follow session changes while
        /// the page is shown.
        /// </summary>
        private IDisposable sessionObserver;

        public PortfolioOverviewPage()
        {
            InitializeComponent();

            // Builds row 0 of gridStockBalance. Each header's YColumn equals its index in columns,
            // which is how a tap finds the sort key to use.
            for (int yColumn = 0; yColumn < columns.Length; yColumn++)
            {
                var gridSortSign = new GridSortSign();
                lstGridSortSign.Add(gridSortSign);
                // Two auto-width cells: the column title first, then its sort sign.
                var header = new CustomGrid { YColumn = yColumn, ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Auto } } };
                header.Children.Add(new Label { Text = columns[yColumn].Title, FontSize = 12, TextColor = Colors.AscDescSortColor, VerticalOptions = LayoutOptions.Center, FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"] }, 0, 0);
                header.Children.Add(gridSortSign, 1, 0);
                // Tapping the sorted column again reverses it; another column starts ascending.
                header.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() =>
                {
                    // For example, with nothing sorted (sortColumn -1), a first tap on "Lot" (1)
                    // gives ASC, a second gives DSC, and a third gives ASC again because the
                    // condition needs the current direction to be ASC. A tap on "Avg" after that
                    // always starts at ASC.
                    columnSort = sortColumn == header.YColumn && columnSort == ColumnSort.ASC ? ColumnSort.DSC : ColumnSort.ASC;
                    sortColumn = header.YColumn;
                    // Clears every sign first, so only the tapped column shows a direction.
                    lstGridSortSign.ForEach(sign => sign.SetNetral());
                    if (columnSort == ColumnSort.ASC) gridSortSign.SetAsc(); else gridSortSign.SetDesc();
                    // UpdateDataGrid reads the page's own columnSort field, not this copy on the
                    // sign.
                    gridSortSign.columnSort = columnSort;
                    UpdateDataGrid();
                }) });
                gridStockBalance.Children.Add(header, yColumn, 0);
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Loads again whenever another account is chosen.
            sessionObserver = Store.AthenaSession.Subscribe(athenaSession => RefreshPageAsync(false));
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The null check covers the case where OnAppearing never set a subscription.
            sessionObserver?.Dispose();
        }

        public async void RefreshPageAsync(bool showMessage = true)
        {
            var athenaSession = Store.AthenaSession.GetState();
            // With no session or no chosen account, the bound fields are cleared and the grid is
            // reduced to its header row.
            if (athenaSession?.BrokerAccountId == null)
            {
                BindingContext = null;
                UpdateDataGrid();
                return;
            }

            try
            {
                // One token serves both requests, so the 10 seconds cover the two calls together,
                // since the second call only starts after the first one ends.
                var token = new CancellationTokenSource(TimeSpan.FromSeconds(10)).Token;
                var overview = await athenaSession.Client.GetPortfolioOverviewAsync(athenaSession.BrokerAccountId, token);
                var portfolio = await athenaSession.Client.GetPortfolioAI1Async(athenaSession.BrokerAccountId, athenaSession.UserId, token);
                BindingContext = new ViewModel
                {
                    BrokerAccountId = athenaSession.BrokerAccountId,
                    AccountName = overview.AccountName,
                    RDN = overview.RDN,
                    StockValue = overview.StockValue,
                    TradingLimit = overview.TradingLimit,
                    PreviousBalance = overview.PreviousBalance,
                    NetToday = overview.NetToday,
                    EndBalance = overview.EndBalance,
                    IssuedPoin = overview.IssuedPoin,
                    CallRatio = overview.CallRatio,
                    CashOnT0 = overview.CashOnT0,
                    CashOnT1 = overview.CashOnT1,
                    CashOnT2 = overview.CashOnT2,
                    AssetValue = overview.AssetValue,
                    GainLossTotal = overview.GainLossTotal,
                    StockBalance = portfolio.portfStock.Select(ps => new PortfolioStock(ps.id, ps.stockCode, ps.lastPrice, ps.volume, ps.avg, ps.availVolume, ps.gainLoss, ps.haircutVal)).ToList()
                };
                // Redraws the rows from the new list, keeping any column and direction the user
                // already chose.
                UpdateDataGrid();

                if (showMessage)
                    DependencyService.Get<IToastMessage>().Show("Portfolio Loaded.");
            }
            catch
            {
                // Any exception ends up here, including cancellation after the 10 seconds.
                // BindingContext and the grid keep whatever they showed before.
                DependencyService.Get<IToastMessage>().Show("Request failed.");
            }
        }

        void BtnRefresh_Clicked(object sender, EventArgs e)
        {
            // Uses the default showMessage of true, so a manual refresh confirms success with a
            // toast.
            RefreshPageAsync();
        }

        /// <summary>
        /// Fills the holdings grid below its header row, in the chosen column's order.
        /// </summary>
        private void UpdateDataGrid()
        {
            // Without a ViewModel the list is empty, so only the header row remains after the
            // removal below.
            var stockBalance = (BindingContext as ViewModel)?.StockBalance ?? new List<PortfolioStock>();
            // Sorts by the chosen column's Key selector. OrderBy and OrderByDescending are stable,
            // so rows with equal keys keep their fetched order.
            if (sortColumn >= 0)
                stockBalance = (columnSort == ColumnSort.ASC ? stockBalance.OrderBy(columns[sortColumn].Key) : stockBalance.OrderByDescending(columns[sortColumn].Key)).ToList();

            // Removes every cell outside row 0, which leaves the headers in place. The ToList copy
            // is needed because removing from Children while enumerating it would change the
            // collection being walked.
            foreach (var cell in gridStockBalance.Children.Where(cell => Grid.GetRow(cell) > 0).ToList())
                gridStockBalance.Children.Remove(cell);
            // Data rows start at row 1, since row 0 holds the headers.
            for (int xRow = 0; xRow < stockBalance.Count; xRow++)
            {
                for (int yColumn = 0; yColumn < columns.Length; yColumn++)
                {
                    // Only the last column (Gain/Loss) is coloured by sign. A GainLoss of -500
                    // gets LoseForeground, 0 gets UnchangedForeground and 1200 gets
                    // GainForeground, while every other column uses the default value colour.
                    var textColor = yColumn < columns.Length - 1 ? Colors.FieldValueDefaultColor
                        : stockBalance[xRow].GainLoss > 0 ? Colors.GainForeground : stockBalance[xRow].GainLoss < 0 ? Colors.LoseForeground : Colors.UnchangedForeground;
                    gridStockBalance.Children.Add(new Label { Text = columns[yColumn].Text(stockBalance[xRow]), FontSize = 12, TextColor = textColor, FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"] }, yColumn, xRow + 1);
                }
            }
        }

        /// <summary>
        /// Bound to the page as its BindingContext. Each *Foreground property maps the sign of its
        /// figure to a colour: positive to gain, negative to lose and zero to unchanged.
        /// </summary>
        private class ViewModel
        {
            public string BrokerAccountId { get; set; }
            public string AccountName { get; set; }
            public string RDN { get; set; }

            public decimal StockValue { get; set; }
            public decimal TradingLimit { get; set; }
            public decimal PreviousBalance { get; set; }
            public decimal NetToday { get; set; }
            public decimal EndBalance { get; set; }
            public decimal IssuedPoin { get; set; }
            public decimal CallRatio { get; set; }
            public decimal CashOnT0 { get; set; }
            public decimal CashOnT1 { get; set; }
            public decimal CashOnT2 { get; set; }
            public decimal AssetValue { get; set; }
            public decimal GainLossTotal { get; set; }

            /// <summary>
            /// For example, a GainLossTotal of -2,000,000 returns LoseForeground, and exactly 0
            /// returns UnchangedForeground.
            /// </summary>
            public Color GainLossTotalForeground
            {
                get
                {
                    if (GainLossTotal > 0) return Colors.GainForeground;
                    else if (GainLossTotal < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color TradingLimitForeground
            {
                get
                {
                    if (TradingLimit > 0) return Colors.GainForeground;
                    else if (TradingLimit < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }


            public Color PreviousBalanceForeground
            {
                get
                {
                    if (PreviousBalance > 0) return Colors.GainForeground;
                    else if (PreviousBalance < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color NetTodayForeground
            {
                get
                {
                    if (NetToday > 0) return Colors.GainForeground;
                    else if (NetToday < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color EndBalanceForeground
            {
                get
                {
                    if (EndBalance > 0) return Colors.GainForeground;
                    else if (EndBalance < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color CallRatioForeground
            {
                get
                {
                    if (CallRatio > 0) return Colors.GainForeground;
                    else if (CallRatio < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color CashOnT0Foreground
            {
                get
                {
                    if (CashOnT0 > 0) return Colors.GainForeground;
                    else if (CashOnT0 < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color CashOnT1Foreground
            {
                get
                {
                    if (CashOnT1 > 0) return Colors.GainForeground;
                    else if (CashOnT1 < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color CashOnT2Foreground
            {
                get
                {
                    if (CashOnT2 > 0) return Colors.GainForeground;
                    else if (CashOnT2 < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color AssetValueForeground
            {
                get
                {
                    if (AssetValue > 0) return Colors.GainForeground;
                    else if (AssetValue < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }

            public Color StockValueForeground
            {
                get
                {
                    if (StockValue > 0) return Colors.GainForeground;
                    else if (StockValue < 0) return Colors.LoseForeground;
                    else return Colors.UnchangedForeground;
                }
            }


            /// <summary>
            /// The holdings for UpdateDataGrid to lay out. It is built fresh on each successful
            /// refresh.
            /// </summary>
            public List<PortfolioStock> StockBalance { get; set; }

        }

        /// <summary>
        /// A header cell that carries its own grid position. The shown code sets only YColumn,
        /// which the tap handler reads back to know which column was tapped.
        /// </summary>
        internal class CustomGrid : Grid
        {
            public int XRow, YColumn;
        }

        /// <summary>
        /// The sort direction shared by the tap handler and UpdateDataGrid.
        /// </summary>
        internal enum ColumnSort
        {
            ASC, DSC
        }

        /// <summary>
        /// A sort indicator made of two labels stacked in the same cell. The background glyph
        /// always shows, and the foreground glyph changes with the direction or is blank when the
        /// column is not sorted.
        /// </summary>
        internal class GridSortSign : Grid
        {
            /// <summary>
            /// Records the last direction the header tap set on this sign.
            /// </summary>
            public ColumnSort columnSort;
            Label lblSortForeSign, lblSortBackgroundSign;
            public GridSortSign()
            {
                // Drawn in the neutral colour at size 12, sitting behind the foreground label.
                lblSortBackgroundSign = new Label
                {
                    Text = "\uF0DC",
                    TextColor = Colors.NetralSortColor,
                    FontSize = 12,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, -2),
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["FontAwesomeProSolid"],
                    HorizontalOptions = LayoutOptions.Start
                };

                // Starts empty, so a new header shows only the background glyph until its column
                // is sorted.
                lblSortForeSign = new Label
                {
                    Text = "",
                    TextColor = Colors.AscDescSortColor,
                    FontSize = 11,
                    VerticalOptions = LayoutOptions.Center,
                    Margin = new Thickness(0, 0, 0, -2),
                    FontFamily = (OnPlatform<string>)Application.Current.Resources["FontAwesomeProSolid"],
                    HorizontalOptions = LayoutOptions.Start
                };

                // Added before the foreground label so that the foreground label draws over it in
                // the shared cell.
                Children.Add(lblSortBackgroundSign, 0, 0);
                Children.Add(lblSortForeSign, 0, 0);

            }
            public void SetAsc()
            {
                // Called by the tap handler when its column becomes the ascending sort.
                lblSortForeSign.Text = "\uF0DE";
            }

            public void SetDesc()
            {
                // Called by the tap handler when its column becomes the descending sort.
                lblSortForeSign.Text = "\uF0DD";
            }

            public void SetNetral()
            {
                // Blank text hides the foreground glyph, which leaves only the background sign
                // visible.
                lblSortForeSign.Text = "";
            }
        }
    }
}
