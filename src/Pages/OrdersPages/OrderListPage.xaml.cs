namespace POST.Pages.OrdersPages
{
    using DataSources.AthenaMessages.Responses;

    using POST.Dialogs;

    using Rg.Plugins.Popup.Services;

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderListPage : ContentPage
    {
        private Xamarin.Forms.View ViewProgressDisplay;
        private readonly ICollection<IDisposable> _observers = new List<IDisposable>();
        /// <summary>
        /// The token source is created with a ten second timeout when the page is constructed.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource = new CancellationTokenSource(TimeSpan.FromSeconds(10));

        private ColumnSort columnSort;
        private List<GridSortSign> lstGridSortSign = new List<GridSortSign>();
        private DateTime lastRefresh = DateTime.Now;

        public OrderListPage()
        {
            this.InitializeComponent();

            this.ViewProgressDisplay = this.CreateProgressDisplay();
            this.ViewProgressDisplay.IsVisible = false;
            // Added after InitializeComponent so it sits above the XAML content in the same cell;
            // it starts hidden.
            this.GridMain.Children.Add(this.ViewProgressDisplay, 0, 0);

            this.CreateDataGrid();

            // The body and header scroll views mirror each other's horizontal offset so the
            // columns stay lined up. Each handler scrolls the other view without animation.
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
        /// Builds a tappable header cell of label and sort sign. Each call adds its sign to
        /// lstGridSortSign, so headers should be built once per page, or the list keeps signs that
        /// are no longer shown.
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
                    // BindingContext is expected to hold a List<Order>; the cast throws if it
                    // holds anything else. An empty or missing list leaves the sort state and
                    // header signs untouched.
                    if (this.BindingContext != null)
                    {
                        List<Order> orders = (List<Order>)this.BindingContext;
                        if (orders != null && orders.Count > 0)
                        {
                            // Clears the sign on every header before setting this one, so only the
                            // tapped column shows a direction.
                            ResetColumnHeader();

                            // One sort direction is shared by all headers: tapping a new column
                            // flips the last direction rather than starting at ascending.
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

                            // yColumn selects the sort key; a value outside 0 to 8 leaves the
                            // order unchanged but still redraws the grid and shows a sign.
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

                            // The sorted copy is passed on; the grid shows this order, and the row
                            // tap handlers depend on BindingContext being in the same order.
                            this.UpdateDataGrid(orders);
                        }
                    }
                })
            });

            return grid;
        }

        /// <summary>
        /// Rewrites one column of the list in place: row i shows arrStr[i], existing rows are
        /// reused and only new rows get a label, a tap handler and a row definition. Each row's
        /// child must sit at child index == row index, because reuse and trimming both address
        /// children by that index.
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
                    // Every data row is a fixed 30 units high.
                    grid.RowDefinitions.Add(new RowDefinition()
                    {
                        Height = 30
                    });

                    label = new Label
                    {
                        HorizontalOptions = layoutOptions,
                        Text = item,
                        TextColor = POST.Constants.Colors.FieldValueDefaultColor,
                        FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["DINProMedium"],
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

                    c.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = new Command(async () =>
                        {
                            if (this.BindingContext != null)
                            {
                                List<Order> orders = (List<Order>)this.BindingContext;
                                if (orders != null && orders.Count > 0)
                                {
                                    // XRow is fixed when the cell is created, so a tap reads
                                    // whatever order currently sits at that position in the bound
                                    // list; after a sort the same cell opens the order now shown
                                    // there, as long as the list in BindingContext matches the
                                    // displayed rows.
                                    var order = orders[c.XRow];

                                    // Only open orders can be amended or withdrawn; every other
                                    // status opens the read-only details popup. Orders whose stock
                                    // is not in the store open nothing.
                                    if (order.OrderStatus == Models.OrderStatus.Open)
                                    {
                                        if (Store.StockById.GetState().TryGetValue(new Models.StockId(order.StockCode, order.MarketType), out var stock))
                                        {
                                            Store.RecentStockIds.AddStock(stock.Id);

                                            if (stock.OpenOrPrevious.HasValue)
                                            {
                                                // Closes any open popups first so only one dialog is
                                                // on the popup stack.
                                                if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                                                {
                                                    await PopupNavigation.Instance.PopAllAsync();
                                                }

                                                // SharesPerLot.Value throws if the stock has no lot
                                                // size. When there is no open or previous price, 0
                                                // is passed as the price.
                                                AmendWithdrawDialog amendWithdraw = new AmendWithdrawDialog(order, stock.OpenOrPrevious.Value, stock.SharesPerLot.Value);
                                                await PopupNavigation.Instance.PushAsync(amendWithdraw);
                                            }
                                            else
                                            {
                                                if (PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0)
                                                {
                                                    await PopupNavigation.Instance.PopAllAsync();
                                                }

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
                    // A reused row takes the new layout options and text; its tap handler and XRow
                    // are kept.
                    grid.Children[row].HorizontalOptions = layoutOptions;
                    label = (Label)((CustomGrid)grid.Children[row]).Children[0];
                    label.Text = item;
                }

                // The cell text is also looked up as a stock code in the RG market, so only
                // columns whose values are stock codes pick up a decoration. A label that was
                // reused keeps its old decoration when the lookup fails.
                if (Store.StockById.GetState().TryGetValue(new Models.StockId(item, Models.MarketType.RG), out var st))
                {
                    label.TextDecorations = st.TextDecoration;
                }

                //for next grid row
                row = row + 1;

            }

            //remove if grid row exceed data
            var remainder = grid.RowDefinitions.Count - row;
            // Trims from the end so indexes stay valid: with 12 rows and 9 items, remainder is 3
            // and rows 11, 10 and 9 are removed. Child and row definition are removed together so
            // the index pairing holds.
            for (int i = 0; i < remainder; i++)
            {
                int lastIndex = grid.RowDefinitions.Count - 1;
                grid.Children.RemoveAt(lastIndex);
                grid.RowDefinitions.RemoveAt(lastIndex);
            }

        }
    }
}
