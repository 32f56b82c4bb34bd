/*
 * Shows the broker account's orders in a scrollable table with a frozen stock-code column,
 * sortable headers and BUY, SELL and NET totals, and refreshes it while the page is visible.
 * InitializeComponent builds the layout in code, CreateDataGrid adds the headers and one column
 * grid per field, and every load or sort passes a list to UpdateDataGrid, which writes it into the
 * columns through UpdateColumn and stores it as BindingContext. Header and row tap handlers read
 * that BindingContext when they fire, so they act on whatever list was shown last. OnAppearing
 * starts the refresh subscriptions and OnDisappearing disposes them.
 */
namespace POST.Pages.OrdersPages
{
    using DataSources.AthenaMessages.Responses;

    using POST.Controls;
    using POST.Dialogs;

    using Rg.Plugins.Popup.Services;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reactive.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using static POST.Pages.PortfolioPages.PortfolioOverviewPage;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderListPage : ContentPage
    {
        /// <summary>
        /// Overlay that covers the table while the first load of a list is running; it is hidden
        /// again when the load finishes or fails.
        /// </summary>
        private Xamarin.Forms.View ViewProgressDisplay;
        /// <summary>
        /// Subscriptions opened in OnAppearing; they are disposed and cleared in OnDisappearing so
        /// that refreshing stops while the page is hidden.
        /// </summary>
        private readonly ICollection<IDisposable> _observers = new List<IDisposable>();
        /// <summary>
        /// Each load replaces this with a new source, so every request gets its own ten-second
        /// timeout.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10));

        /// <summary>
        /// One direction shared by all columns and flipped on every header tap, whichever column is
        /// tapped. For example, tapping Price sorts ascending, and tapping Lot after that sorts
        /// descending.
        /// </summary>
        private ColumnSort columnSort;
        /// <summary>
        /// Holds one sort sign per header, filled by ToHeader. All of them are reset before each
        /// sort, so only the tapped column shows a direction.
        /// </summary>
        private List<GridSortSign> lstGridSortSign = new List<GridSortSign>();
        private DateTime lastRefresh = DateTime.Now;

        private Grid GridMain, fixedGrid, tableGrid, columnsGrid, RowHeaders, headerGrid;
        private ScrollView verticalScrollView, horizontalScrollView, headerScrollView;
        private KernedLabel lblBuy, lblSell, lblNet;
        private Button BuyButton, SellButton;

        public OrderListPage()
        {
            // This must run first: it creates GridMain and the grids that CreateDataGrid fills,
            // and it adds the HeaderLabelStyle resource that ToHeader reads.
            this.InitializeComponent();

            this.ViewProgressDisplay = this.CreateProgressDisplay();
            this.ViewProgressDisplay.IsVisible = false;
            // The overlay is added after contentGrid in the same cell, so it is drawn on top of
            // the table.
            this.GridMain.Children.Add(this.ViewProgressDisplay, 0, 0);

            this.CreateDataGrid();

            // The column body and the header row sit in separate horizontal scroll views; each one
            // copies the other's X offset so that headers stay above their columns.
            this.horizontalScrollView.Scrolled += async (sender, args) =>
            {
                await this.headerScrollView.ScrollToAsync(args.ScrollX, 0, false);
            };

            this.headerScrollView.Scrolled += async (sender, args) =>
            {
                await this.horizontalScrollView.ScrollToAsync(args.ScrollX, 0, false);
            };
        }

        /// <summary>
        /// Builds a header cell with a title and a sort sign. Tapping it sorts the shown orders by
        /// the column numbered yColumn and redraws them; with no list or an empty list, a tap does
        /// nothing.
        /// </summary>
        private CustomGrid ToHeader(string title, int yColumn, LayoutOptions layoutOptions)
        {
            Label label = new Label()
            {
                Text = title,
                Style = (Style)Resources["HeaderLabelStyle"]
            };

            GridSortSign gridSortSign = new GridSortSign();
            lstGridSortSign.Add(gridSortSign);

            CustomGrid grid = new CustomGrid()
            {
                HorizontalOptions = layoutOptions,
                YColumn = yColumn,
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition() { Width = GridLength.Auto },
                    new ColumnDefinition() { Width = GridLength.Auto }
                },
                ColumnSpacing = 1
            };

            grid.Children.Add(label);
            grid.Children.Add(gridSortSign);

            Grid.SetRow(label, 0);
            Grid.SetColumn(label, 0);

            Grid.SetRow(gridSortSign, 0);
            Grid.SetColumn(gridSortSign, 1);

            grid.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    if (this.BindingContext != null)
                    {
                        // BindingContext is only set by UpdateDataGrid, to a List<Order>, or
                        // cleared to null in LoadOrdersAsync.
                        List<Order> orders = (List<Order>)this.BindingContext;
                        if (orders != null && orders.Count > 0)
                        {
                            ResetColumnHeader();

                            if (this.columnSort == ColumnSort.ASC)
                            {
                                this.columnSort = ColumnSort.DSC;
                                gridSortSign.SetDesc();
                            }
                            else
                            {
                                this.columnSort = ColumnSort.ASC;
                                gridSortSign.SetAsc();
                            }

                            // The case numbers are the indexes of Headers; a yColumn outside 0 to
                            // 8 leaves the order unchanged but still flips the sign.
                            switch (yColumn)
                            {
                                case 0:
                                    if (this.columnSort == ColumnSort.ASC)
                                        orders = orders.OrderBy(ps => ps.StockCode).ToList();
                                    else
                                        orders = orders.OrderByDescending(ps => ps.StockCode).ToList();
                                    break;
                                case 1:
                                    if (this.columnSort == ColumnSort.ASC)
                                        orders = orders.OrderBy(ps => ps.Action).ToList();
                                    else
                                        orders = orders.OrderByDescending(ps => ps.Action).ToList();
                                    break;
                                case 2:
                                    if (this.columnSort == ColumnSort.ASC)
                                        orders = orders.OrderBy(ps => ps.Price).ToList();
                                    else
                                        orders = orders.OrderByDescending(ps => ps.Price).ToList();
                                    break;
                                case 3:
                                    if (this.columnSort == ColumnSort.ASC)
                                        orders = orders.OrderBy(ps => ps.Volume).ToList();
                                    else
                                        orders = orders.OrderByDescending(ps => ps.Volume).ToList();
                                    break;
                                case 4:
                                    if (this.columnSort == ColumnSort.ASC)
                                        orders = orders.OrderBy(ps => ps.RemainingVolume).ToList();
                                    else
                                        orders = orders.OrderByDescending(ps => ps.RemainingVolume).ToList();
                                    break;
                                case 5:
                                    if (this.columnSort == ColumnSort.ASC)
                                        orders = orders.OrderBy(ps => ps.TradedVolume).ToList();
                                    else
                                        orders = orders.OrderByDescending(ps => ps.TradedVolume).ToList();
                                    break;
                                case 6:
                                    if (this.columnSort == ColumnSort.ASC)
                                        orders = orders.OrderBy(ps => ps.OrderStatus).ToList();
                                    else
                                        orders = orders.OrderByDescending(ps => ps.OrderStatus).ToList();
                                    break;
                                case 7:
                                    if (this.columnSort == ColumnSort.ASC)
                                        orders = orders.OrderBy(ps => ps.OrderId).ToList();
                                    else
                                        orders = orders.OrderByDescending(ps => ps.OrderId).ToList();
                                    break;
                                case 8:
                                    if (this.columnSort == ColumnSort.ASC)
                                        orders = orders.OrderBy(ps => ps.Placed).ToList();
                                    else
                                        orders = orders.OrderByDescending(ps => ps.Placed).ToList();
                                    break;
                            }

                            // Because LoadOrdersAsync keeps the order that is already shown, this
                            // sort also holds across later refreshes.
                            this.UpdateDataGrid(orders);
                        }
                    }
                })
            });

            return grid;
        }

        /// <summary>
        /// Writes one cell per string into a column grid and reuses existing rows, so refreshes do
        /// not rebuild the cells or their tap handlers. Rows beyond the new count are removed. The
        /// cell at index n is both Children[n] and RowDefinitions[n], and this method only adds and
        /// removes at the end to keep it that way.
        /// </summary>
        private void UpdateColumn(Grid grid, string[] arrStr, LayoutOptions layoutOptions)
        {
            int row = 0;

            if (grid.RowDefinitions == null)
            {
                grid.RowDefinitions = new RowDefinitionCollection();
            }

            Label label = null;
            foreach (var item in arrStr)
            {

                //check for grid row index exist or not, because if exist we no need to create again
                if (grid.RowDefinitions.Count <= row)
                {
                    // Each new row gets a fixed height of 30, so rows line up across the frozen
                    // code column and every other column.
                    grid.RowDefinitions.Add(new RowDefinition()
                    {
                        Height = 30
                    });

                    label = new Label
                    {
                        HorizontalOptions = layoutOptions,
                        Text = item,
                        TextColor = POST.Constants.Colors.FieldValueDefaultColor,
                        FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = 12,
                        LineBreakMode = LineBreakMode.TailTruncation
                    };

                    CustomGrid c = new CustomGrid()
                    {
                        Children =
                        {
                            label
                        },
                        XRow = row
                    };

                    // The handler looks up the order by the cell's XRow in the current
                    // BindingContext when the tap happens. A reused row therefore opens the order
                    // it shows now, even after a sort or refresh.
                    c.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(async () =>
                        {
                            if (this.BindingContext != null)
                            {
                                List<Order> orders = (List<Order>)this.BindingContext;
                                if (orders != null && orders.Count > 0)
                                {
                                    var order = orders[c.XRow];

                                    // Open orders get the amend or withdraw dialog; any other
                                    // status gets a read-only information dialog. If the stock is
                                    // not in the store, the tap does nothing.
                                    if (order.OrderStatus == Models.OrderStatus.Open)
                                    {
                                        if (Store.StockById.GetState().TryGetValue(new Models.StockId(order.StockCode, order.MarketType), out var stock))
                                        {
                                            Store.RecentStockIds.AddStock(stock.Id);

                                            if (stock.OpenOrPrevious.HasValue)
                                            {
                                                if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                                                {
                                                    // Any open popups are closed first, so only the new
                                                    // dialog is on the popup stack.
                                                    await PopupNavigation.Instance.PopAllAsync();
                                                }

                                                AmendWithdrawDialog amendWithdraw = new AmendWithdrawDialog(order, stock.OpenOrPrevious.Value, stock.SharesPerLot.Value);
                                                await PopupNavigation.Instance.PushAsync(amendWithdraw);
                                            }
                                            else
                                            {
                                                if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                                                {
                                                    await PopupNavigation.Instance.PopAllAsync();
                                                }

                                                // With no open or previous price for the stock, the
                                                // dialog is given 0 as its price.
                                                AmendWithdrawDialog amendWithdraw = new AmendWithdrawDialog(order, 0, stock.SharesPerLot.Value);
                                                await PopupNavigation.Instance.PushAsync(amendWithdraw);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (Store.StockById.GetState().TryGetValue(new Models.StockId(order.StockCode, order.MarketType), out var stock))
                                        {
                                            Store.RecentStockIds.AddStock(stock.Id);

                                            if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                                            {
                                                await PopupNavigation.Instance.PopAllAsync();
                                            }

                                            OrderInformationDialog orderInfo = new OrderInformationDialog(order, stock.SharesPerLot.Value);
                                            await PopupNavigation.Instance.PushAsync(orderInfo);
                                        }
                                    }
                                }
                            }
                        })
                    });
                    
                    grid.Children.Add(c, 0, row);
                }
                else
                {
                    // The reused cell takes the new alignment, because the same column grid can
                    // receive a different LayoutOptions.
                    grid.Children[row].HorizontalOptions = layoutOptions;
                    label = (Label)((CustomGrid)grid.Children[row]).Children[0];
                    label.Text = item;
                }

                // The cell text is also looked up as a stock code in the RG market, so only
                // columns whose values are stock codes pick up a decoration. A label that was
                // reused drops its old decoration when the lookup fails.
                if (Store.StockById.GetState().TryGetValue(new Models.StockId(item, Models.MarketType.RG), out var st))
                {
                    label.TextDecorations = st.TextDecoration;
                }
                else
                {
                    label.TextDecorations = TextDecorations.None;
                }

                //for next grid row
                row = row + 1;

            }

            //remove if grid row exceed data
            var remainder = grid.RowDefinitions.Count - row;
            // Removes rows from the end, the child cell together with its definition. For example,
            // 5 rows and 3 items give a remainder of 2, so index 4 is removed and then index 3.
            for (int i = 0; i < remainder; i++)
            {
                int lastIndex = grid.RowDefinitions.Count - 1;
                grid.Children.RemoveAt(lastIndex);
                grid.RowDefinitions.RemoveAt(lastIndex);
            }

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The list is loaded for the chosen account and then every three seconds while shown, so fills,
            // amendments and withdrawals show.
            _observers.Add(Store.AthenaSession.Subscribe(session => Device.BeginInvokeOnMainThread(async () => await LoadOrdersAsync())));
            // Observable.Interval fires off the UI thread, so the load is marshalled to the main
            // thread like the session subscription.
            _observers.Add(Observable.Interval(TimeSpan.FromSeconds(3)).Subscribe(_ => Device.BeginInvokeOnMainThread(async () => await LoadOrdersAsync())));
        }

        protected override void OnDisappearing()
        {
            // Clearing the list after disposal means the next OnAppearing starts with only its own
            // two subscriptions.
            foreach (var observer in _observers) observer.Dispose();
            _observers.Clear();
            base.OnDisappearing();
        }

        /// <summary>
        /// Orders already shown keep their row (so a sort holds); new ones go below them.
        /// </summary>
        private async Task LoadOrdersAsync()
        {
            // A missing session or a session without an account both give null here.
            var account = Store.AthenaSession.GetState()?.BrokerAccountId;
            if (account == null)
            {
                this.UpdateDataGrid(new List<Order>());
                // UpdateDataGrid has just set BindingContext to the empty list; setting it to null
                // makes the next successful load show the overlay again.
                this.BindingContext = null;
                // This also clears the 0 totals that UpdateDataGrid just wrote.
                this.lblBuy.Text = this.lblSell.Text = this.lblNet.Text = null;
                return;
            }
            // The overlay only appears when nothing is shown yet; periodic refreshes of a visible
            // list run without it.
            this.ViewProgressDisplay.IsVisible = this.BindingContext == null;
            _cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10));
            try
            {
                var orders = await DataSources.AthenaClient.Current.GetOrdersAsync(account, _cancellationTokenSource.Token);
                var shown = (this.BindingContext as List<Order>)?.Select(o => o.OrderId).ToList() ?? new List<long>();
                // OrderBy is stable, so new orders keep the server's order among themselves. For
                // example, shown [7, 3] and fetched [3, 9, 7, 5] give keys 1, max, 0, max, which
                // sorts to [7, 3, 9, 5].
                this.UpdateDataGrid(orders.OrderBy(o => shown.Contains(o.OrderId) ? shown.IndexOf(o.OrderId) : int.MaxValue).ToList());
                lastRefresh = DateTime.Now;
            }
            catch (Exception)
            {
                // The next refresh tries again.
            }
            // Runs after both success and failure, so a failed or timed-out request never leaves
            // the overlay up.
            this.ViewProgressDisplay.IsVisible = false;
        }

        /// <summary>
        /// Opaque page-coloured panel with a centred running spinner; it hides the table beneath it
        /// while it is visible.
        /// </summary>
        private Xamarin.Forms.View CreateProgressDisplay()
        {
            return new Grid
            {
                BackgroundColor = (Color)Application.Current.Resources["PageBackgroundColor"],
                Children =
                {
                    new ActivityIndicator { IsRunning = true, Color = (Color)Application.Current.Resources["AccentColor"], HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center }
                }
            };
        }

        /// <summary>
        /// The index of each title is the yColumn used by the sort switch. Titles 1 to 8 map to
        /// columnsGrid children 0 to 7 and to the field functions in UpdateDataGrid.
        /// </summary>
        private static readonly string[] Headers = { "Code", "Action", "Price", "Lot", "Rem", "Traded", "Status", "Order ID", "Time" };

        /// <summary>
        /// Column 0 (the stock code) is the frozen RowHeaders; columns 1 to 8 are grids of 80 wide in
        /// columnsGrid, under their headers in headerGrid.
        /// </summary>
        private void CreateDataGrid()
        {
            this.fixedGrid.Children.Add(ToHeader(Headers[0], 0, LayoutOptions.Start));
            for (int i = 1; i < Headers.Length; i++)
            {
                this.headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
                this.columnsGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = 80 });
                // Action (1) and Status (6) are left-aligned and the rest are right-aligned;
                // UpdateDataGrid aligns the same columns with its shifted indexes 0 and 5.
                this.headerGrid.Children.Add(ToHeader(Headers[i], i, i == 1 || i == 6 ? LayoutOptions.Start : LayoutOptions.End), i - 1, 0);
                // Each empty Grid is a column container that UpdateColumn fills with row cells.
                this.columnsGrid.Children.Add(new Grid(), i - 1, 0);
            }
        }

        /// <summary>
        /// Shows the orders in this order and keeps them as BindingContext, so a row's tap opens the order it
        /// shows. BUY and SELL total the value of what each side has open or traded; NET is BUY less SELL.
        /// </summary>
        private void UpdateDataGrid(List<Order> orders)
        {
            this.BindingContext = orders;
            // The stock codes go into the frozen column, which is the column whose cells pick up a
            // stock's text decoration.
            UpdateColumn(this.RowHeaders, orders.Select(o => o.StockCode).ToArray(), LayoutOptions.Start);
            var columns = new Func<Order, string>[]
            {
                o => o.Action.ToString().ToUpper(), o => o.Price.ToString("N0"), o => o.Volume.ToString("N0"), o => o.RemainingVolume.ToString("N0"),
                o => o.TradedVolume.ToString("N0"), o => o.OrderStatus.ToString(), o => o.OrderId.ToString(), o => o.Placed.ToString("HH:mm:ss")
            };
            for (int i = 0; i < columns.Length; i++)
                UpdateColumn((Grid)this.columnsGrid.Children[i], orders.Select(columns[i]).ToArray(), i == 0 || i == 5 ? LayoutOptions.Start : LayoutOptions.End);

            // Volumes are multiplied by the stock's shares per lot; an unknown stock or a null
            // SharesPerLot counts as 0. For example, price 1000, remaining 2 and traded 3 at 100
            // shares per lot give 1000 × 5 × 100 = 500000.
            decimal Total(Models.OrderAction action) => orders.Where(o => o.Action == action).Sum(o => o.Price * (o.RemainingVolume + o.TradedVolume) *
                (Store.StockById.GetState().TryGetValue(new Models.StockId(o.StockCode, o.MarketType), out var stock) ? stock.SharesPerLot ?? 0 : 0));
            this.lblBuy.Text = Total(Models.OrderAction.Buy).ToString("N0");
            this.lblSell.Text = Total(Models.OrderAction.Sell).ToString("N0");
            // NET computes both totals again, so it always matches the BUY and SELL values shown
            // above it.
            this.lblNet.Text = (Total(Models.OrderAction.Buy) - Total(Models.OrderAction.Sell)).ToString("N0");
        }

        /// <summary>
        /// Sets every header's sort sign to neutral before the tapped header shows its new
        /// direction.
        /// </summary>
        private void ResetColumnHeader()
        {
            foreach (var gridSortSign in lstGridSortSign)
                gridSortSign.SetNetral();
        }

        /// <summary>
        /// The caller string passed on tells the search page which button opened it.
        /// </summary>
        private async void BuyButton_Clicked(object sender, EventArgs e) => await OpenStockSearchAsync("BuyButton");

        private async void SellButton_Clicked(object sender, EventArgs e) => await OpenStockSearchAsync("SellButton");

        /// <summary>
        /// Without an account the account selector opens instead; the search then opens the order dialog.
        /// </summary>
        private async Task OpenStockSearchAsync(string caller)
        {
            // The account is read from the session state at the time of the tap, so the buttons
            // follow account changes without a refresh.
            if (Store.AthenaSession.GetState()?.BrokerAccountId == null)
                await PopupNavigation.Instance.PushAsync(new TradingAccountSelector());
            else
                await MainPage.NavigationPage.PushAsync(new StockSearchPage(caller));
        }

        /// <summary>
        /// Builds the page in code. The content grid has three rows: the table (star), the totals
        /// (50) and the buttons (40). In the table, the header row stays outside the vertical
        /// scroll, so it stays fixed. The vertical scroll view moves the frozen code column and the
        /// column body together. The column body is offset by 95 and scrolls under RowHeaders,
        /// which is added after it with an opaque background, so it covers the scrolled columns.
        /// The header scroll view has the same 95 offset, to the right of the fixed code header.
        /// </summary>
        private void InitializeComponent() {
            ResourceDictionary appResources = Application.Current.Resources;

            BackgroundColor = (Color)appResources["PageBackgroundColor"];

            Style HeaderLabelStyle = new Style(typeof(Label));
            HeaderLabelStyle.Setters.Add(new Setter { Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center });
            HeaderLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 12d });
            HeaderLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = appResources["AccentColor"] });
            HeaderLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, -2) });
            HeaderLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = appResources["DINProMedium"] });
            Resources.Add("HeaderLabelStyle", HeaderLabelStyle);

            Style FieldName = new Style(typeof(KernedLabel));
            FieldName.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });
            FieldName.Setters.Add(new Setter { Property = KernedLabel.LetterSpacingProperty, Value = 0.04f });
            FieldName.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, -5, 0, 10) });
            FieldName.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Color.FromHex("#707070") });
            FieldName.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 10d });
            FieldName.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = appResources["DINProMedium"] });
            Resources.Add("FieldName", FieldName);

            Style FieldValue = new Style(typeof(KernedLabel));
            FieldValue.Setters.Add(new Setter { Property = View.HorizontalOptionsProperty, Value = LayoutOptions.End });
            FieldValue.Setters.Add(new Setter { Property = KernedLabel.LetterSpacingProperty, Value = 0.04f });
            FieldValue.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = appResources["FieldValueDefaultColor"] });
            FieldValue.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 13d });
            FieldValue.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = appResources["DINProBold"] });
            Resources.Add("FieldValue", FieldValue);

            GridMain = new Grid();

            Grid contentGrid = new Grid { RowSpacing = 0 };
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(50) });
            contentGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(40) });

            Grid tableContainer = new Grid {
                RowSpacing = 0,
                Margin = new Thickness(0, 5, 5, 0),
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(tableContainer, 0);
            tableContainer.RowDefinitions.Add(new RowDefinition { Height = new GridLength(30) });
            tableContainer.RowDefinitions.Add(new RowDefinition { Height = GridLength.Star });

            fixedGrid = new Grid { BackgroundColor = (Color)appResources["PageBackgroundColor"] };
            Grid.SetRow(fixedGrid, 0);
            Grid.SetColumn(fixedGrid, 0);
            tableContainer.Children.Add(fixedGrid);

            verticalScrollView = new ScrollView {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalOptions = LayoutOptions.FillAndExpand,
                VerticalScrollBarVisibility = ScrollBarVisibility.Default,
                Orientation = ScrollOrientation.Vertical
            };
            Grid.SetRow(verticalScrollView, 1);
            Grid.SetColumn(verticalScrollView, 0);
            Grid.SetRowSpan(verticalScrollView, 2);

            tableGrid = new Grid();
            tableGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(95) });
            tableGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });

            horizontalScrollView = new ScrollView {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalOptions = LayoutOptions.Fill,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal
            };
            Grid.SetRow(horizontalScrollView, 0);
            Grid.SetColumn(horizontalScrollView, 0);
            Grid.SetColumnSpan(horizontalScrollView, 2);

            columnsGrid = new Grid { Margin = new Thickness(95, 0, 0, 0) };
            horizontalScrollView.Content = columnsGrid;
            tableGrid.Children.Add(horizontalScrollView);

            RowHeaders = new Grid { BackgroundColor = (Color)appResources["PageBackgroundColor"] };
            Grid.SetRow(RowHeaders, 0);
            Grid.SetColumn(RowHeaders, 0);
            tableGrid.Children.Add(RowHeaders);

            verticalScrollView.Content = tableGrid;
            tableContainer.Children.Add(verticalScrollView);

            headerScrollView = new ScrollView {
                HorizontalOptions = LayoutOptions.Fill,
                HorizontalScrollBarVisibility = ScrollBarVisibility.Never,
                VerticalOptions = LayoutOptions.Fill,
                VerticalScrollBarVisibility = ScrollBarVisibility.Never,
                Orientation = ScrollOrientation.Horizontal,
                Margin = new Thickness(95, 0, 0, 0),
                InputTransparent = false
            };
            Grid.SetRow(headerScrollView, 0);
            Grid.SetColumn(headerScrollView, 0);
            headerGrid = new Grid();
            headerScrollView.Content = headerGrid;
            tableContainer.Children.Add(headerScrollView);

            contentGrid.Children.Add(tableContainer);

            Grid bottomLabelGrid = new Grid {
                Padding = new Thickness(0, 8, 8, 0),
                BackgroundColor = (Color)appResources["PrimaryColor"]
            };
            Grid.SetRow(bottomLabelGrid, 1);
            bottomLabelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            bottomLabelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            bottomLabelGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            bottomLabelGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            bottomLabelGrid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            lblBuy = new KernedLabel { Style = FieldValue };
            Grid.SetRow(lblBuy, 0);
            Grid.SetColumn(lblBuy, 0);
            bottomLabelGrid.Children.Add(lblBuy);

            KernedLabel buyCaption = new KernedLabel { Text = "BUY", Style = FieldName };
            Grid.SetRow(buyCaption, 1);
            Grid.SetColumn(buyCaption, 0);
            bottomLabelGrid.Children.Add(buyCaption);

            lblSell = new KernedLabel { Style = FieldValue };
            Grid.SetRow(lblSell, 0);
            Grid.SetColumn(lblSell, 1);
            bottomLabelGrid.Children.Add(lblSell);

            KernedLabel sellCaption = new KernedLabel { Text = "SELL", Style = FieldName };
            Grid.SetRow(sellCaption, 1);
            Grid.SetColumn(sellCaption, 1);
            bottomLabelGrid.Children.Add(sellCaption);

            lblNet = new KernedLabel { Style = FieldValue };
            Grid.SetRow(lblNet, 0);
            Grid.SetColumn(lblNet, 2);
            bottomLabelGrid.Children.Add(lblNet);

            KernedLabel netCaption = new KernedLabel { Text = "NET", Style = FieldName };
            Grid.SetRow(netCaption, 1);
            Grid.SetColumn(netCaption, 2);
            bottomLabelGrid.Children.Add(netCaption);

            contentGrid.Children.Add(bottomLabelGrid);

            Grid bottomButtonGrid = new Grid { Padding = new Thickness(4, 0, 4, 4) };
            Grid.SetRow(bottomButtonGrid, 2);
            bottomButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
            bottomButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());

            BuyButton = new Button {
                Text = "BUY",
                FontFamily = (OnPlatform<string>)appResources["DINProBold"],
                BackgroundColor = (Color)appResources["DangerColor"],
                TextColor = (Color)appResources["FieldValueDefaultColor"]
            };
            Grid.SetColumn(BuyButton, 0);
            BuyButton.Clicked += new System.EventHandler(this.BuyButton_Clicked);
            bottomButtonGrid.Children.Add(BuyButton);

            SellButton = new Button {
                Text = "SELL",
                FontFamily = (OnPlatform<string>)appResources["DINProBold"],
                BackgroundColor = (Color)appResources["SuccessColor"],
                TextColor = (Color)appResources["FieldValueDefaultColor"]
            };
            Grid.SetColumn(SellButton, 1);
            SellButton.Clicked += new System.EventHandler(this.SellButton_Clicked);
            bottomButtonGrid.Children.Add(SellButton);

            contentGrid.Children.Add(bottomButtonGrid);

            GridMain.Children.Add(contentGrid);
            this.Content = GridMain;
        }
    }
}
