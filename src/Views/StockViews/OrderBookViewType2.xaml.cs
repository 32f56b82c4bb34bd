/*
 * Shows a live order book for one stock as six columns (bid volume, bid frequency, bid price, ask
 * price, ask frequency, ask volume), with summed volumes and frequencies underneath, and opens an
 * order dialog when a bid or ask price is tapped. InitializeComponent builds the whole layout in
 * code. The constructor then wires a data-feed client whose order book messages pass through a
 * throttled dispatcher into Store.OrderBook. OnAppearing clears the stock's book, subscribes to
 * quotes and to the store, and starts the client; OnDisappearing undoes each of these, so the two
 * calls belong in pairs. A help overlay over the book explains price taps and can be switched off
 * permanently through a setting.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Plugin.Settings;
using POST.DataSources;
using POST.DataSources.DataFeedMessages;
using POST.DataSources.DataFeedRequests;
using POST.Models;
using POST.ViewCells;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Views.StockViews
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderBookViewType2 : ContentView, IContentView_Stock
    {
        /// <summary>
        /// Settings key marking that a price has been tapped before; the value is stored as the
        /// string "True".
        /// </summary>
        const string keyIsOrderBookTappedByUser = "IsOrderBookTappedByUser";
        /// <summary>
        /// Settings key for the help overlay: only its presence is checked, never its value.
        /// </summary>
        const string keyNeverShowOrderBookHelp = "NeverShowOrderBookHelp";
        /// <summary>
        /// Builds, starts and stops the feed client from one ClientState, so OnDisappearing can
        /// still reach the dispatcher the client feeds.
        /// </summary>
        private readonly DataFeedClientStateManager<ClientState> _clientStateManager;
        /// <summary>
        /// Subscriptions made in OnAppearing; OnDisappearing disposes and empties them so repeated
        /// appearances don't stack handlers.
        /// </summary>
        private readonly ICollection<IDisposable> _observers = new List<IDisposable>();

        /// <summary>
        /// Root grid holding the book and, in the same cell and added after it, the help overlay
        /// drawn on top.
        /// </summary>
        Grid grdMarketMover;
        ListView OrderBookListViewType2;
        Label lblBidVolSum;
        Label lblBidFreqSum;
        Label lblAskFreqSum;
        Label lblAskVolSum;
        RelativeLayout layoutHelp;
        Frame FrameBidPriceHelp;
        Frame askPriceHelpFrame;
        Label lblHelpBidOfferPrice;
        Label lblHelpBidOfferMap;
        Image imgPointFinger;
        Image imgTapToBuySell;
        Image imgTapAnywhereToDismiss;
        Image imgTopOverlay;
        Switch switchNeverShowAgain;
        Image imgNeverShowAgain;

        public OrderBookViewType2()
        {
            // This must run first, because the lines below use the list, switch and overlay it
            // creates.
            InitializeComponent();
            OrderBookListViewType2.ItemTemplate = CreateOrderBookLevelTemplate();

            OrderBookListViewType2.IsPullToRefreshEnabled = false;

            switchNeverShowAgain.Toggled += SwithNeverShowAgain_Toggled;
            // A tap anywhere on the overlay goes down the same path as toggling the switch, so it
            // also closes the overlay.
            layoutHelp.GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(() => SwithNeverShowAgain_Toggled(null, null)) });

            // The request factory reads StockId whenever the client builds its subscription, so
            // with no stock set it subscribes to nothing. Order book messages are handed to the
            // dispatcher, which feeds them to Store.OrderBook.BatchUpdate.
            _clientStateManager = new DataFeedClientStateManager<ClientState>(
                new ClientState
                {
                    ThrottledDispatcher = new POST.Stores.ThrottledDispatcher<OrderBook, OrderBookMessage>(
                        Store.OrderBook, Store.OrderBook.BatchUpdate, TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(2))
                },
                state => StockViewClient.Create(
                    () => StockId == null ? new DataFeedRequestBase[0] : new[] { new SubscribeOrderBookRequest(StockId.Value) },
                    message =>
                    {
                        // Messages of any other type are ignored.
                        if (message is OrderBookMessage m) state.ThrottledDispatcher.Dispatch(m);
                    }));
        }

        /// <summary>
        /// Only stores the id; the book is cleared and subscribed in the next OnAppearing.
        /// </summary>
        public void SetStock(StockId? stockId)
        {
            StockId = stockId;
        }

        /// <summary>
        /// Starts the stock's book afresh (levels gone while away would stay otherwise), keeps its
        /// previous and last prices from the quotes, and shows every change of it.
        /// </summary>
        public void OnAppearing()
        {
            if (StockId == null) return;
            Store.OrderBook.Clear(StockId.Value);
            // Maps each stock dictionary snapshot to this stock and skips it until it has a
            // previous price. It then forwards only changed pairs: snapshots with previous 100 and
            // last 102 followed by another 100/102 push the prices once.
            _observers.Add(Store.StockById
                .Select(stockById => stockById.TryGetValue(StockId.Value, out var stock) ? stock : null)
                .Where(stock => stock?.Previous != null)
                .DistinctUntilChanged(stock => (stock.Previous, stock.LastOrPrevious))
                .Subscribe(stock =>
                {
                    Store.OrderBook.SetPrevious(stock.Previous.Value);
                    Store.OrderBook.SetLastPrice(stock.LastOrPrevious.Value);
                }));
            // Each store change rebuilds the rows and the sums.
            _observers.Add(Store.OrderBook.Subscribe(orderBook => UpdateOrderBookInfo(orderBook)));
            // The client starts last, so messages arrive only after the book is cleared and the
            // store subscription exists.
            _clientStateManager.StartClient();
        }

        public void OnDisappearing()
        {
            // Stopping the client first means no new message reaches the dispatcher once Discard
            // has been called on it.
            _clientStateManager.StopClient();
            _clientStateManager.State.ThrottledDispatcher.Discard();
            foreach (var observer in _observers)
                observer.Dispose();
            _observers.Clear();
        }

        /// <summary>
        /// The book grid has a 25-high header, a star-sized list row and a 25-high sum row. All
        /// three share one six-column layout, so the headers, rows and sums line up. The overlay is
        /// a RelativeLayout at 80% black that starts hidden. Its help frames sit in columns 2 and 3
        /// of the same column layout, so they frame the bid and ask price columns.
        /// </summary>
        private void InitializeComponent()
        {
            BackgroundColor = (Color)AppResource("PageBackgroundColor");

            var headerLabelStyle = new Style(typeof(Label));
            headerLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 12d });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = AppResource("AccentColor") });
            headerLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, -2) });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = AppResource("DINProMedium") });
            headerLabelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            Resources.Add("HeaderLabelStyle", headerLabelStyle);

            var sumLabelStyle = new Style(typeof(Label));
            sumLabelStyle.Setters.Add(new Setter { Property = Label.VerticalTextAlignmentProperty, Value = TextAlignment.Center });
            sumLabelStyle.Setters.Add(new Setter { Property = Label.FontSizeProperty, Value = 12d });
            sumLabelStyle.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = AppResource("FieldValueDefaultColor") });
            sumLabelStyle.Setters.Add(new Setter { Property = View.MarginProperty, Value = new Thickness(0, 0, 0, -2) });
            sumLabelStyle.Setters.Add(new Setter { Property = Label.FontFamilyProperty, Value = AppResource("DINProMedium") });
            sumLabelStyle.Setters.Add(new Setter { Property = Label.HorizontalTextAlignmentProperty, Value = TextAlignment.Center });
            Resources.Add("SumLabelStyle", sumLabelStyle);

            grdMarketMover = new Grid();

            var orderBookGrid = new Grid();
            orderBookGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            orderBookGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            orderBookGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });

            var headerGrid = new Grid { Padding = new Thickness(0) };
            Grid.SetRow(headerGrid, 0);
            AddOrderBookColumns(headerGrid);
            headerGrid.Children.Add(CreateLabel(0, headerLabelStyle, "VOL"));
            headerGrid.Children.Add(CreateLabel(1, headerLabelStyle, "FRQ"));
            headerGrid.Children.Add(CreateLabel(2, headerLabelStyle, "BID"));
            headerGrid.Children.Add(CreateLabel(3, headerLabelStyle, "ASK"));
            headerGrid.Children.Add(CreateLabel(4, headerLabelStyle, "FRQ"));
            headerGrid.Children.Add(CreateLabel(5, headerLabelStyle, "VOL"));
            orderBookGrid.Children.Add(headerGrid);

            var listGrid = new Grid();
            Grid.SetRow(listGrid, 1);
            OrderBookListViewType2 = new ListView(ListViewCachingStrategy.RecycleElement)
            {
                RowHeight = 22,
                BackgroundColor = (Color)AppResource("PageBackgroundColor"),
                SeparatorColor = (Color)AppResource("ListViewSeparatorColor")
            };
            listGrid.Children.Add(OrderBookListViewType2);
            orderBookGrid.Children.Add(listGrid);

            var summaryGrid = new Grid { Padding = new Thickness(0) };
            Grid.SetRow(summaryGrid, 2);
            AddOrderBookColumns(summaryGrid);
            lblBidVolSum = CreateLabel(0, sumLabelStyle);
            summaryGrid.Children.Add(lblBidVolSum);
            lblBidFreqSum = CreateLabel(1, sumLabelStyle);
            summaryGrid.Children.Add(lblBidFreqSum);
            summaryGrid.Children.Add(CreateLabel(2, headerLabelStyle, "SUM"));
            summaryGrid.Children.Add(CreateLabel(3, headerLabelStyle, "SUM"));
            lblAskFreqSum = CreateLabel(4, sumLabelStyle);
            summaryGrid.Children.Add(lblAskFreqSum);
            lblAskVolSum = CreateLabel(5, sumLabelStyle);
            summaryGrid.Children.Add(lblAskVolSum);
            orderBookGrid.Children.Add(summaryGrid);

            grdMarketMover.Children.Add(orderBookGrid);

            layoutHelp = new RelativeLayout
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BackgroundColor = new Color(0, 0, 0, 0.8)
            };

            var helpGrid = new Grid();
            helpGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(25) });
            helpGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(22) });
            helpGrid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(22) });

            var helpPriceGrid = new Grid { Padding = new Thickness(0), Margin = new Thickness(0) };
            Grid.SetRow(helpPriceGrid, 1);
            AddOrderBookColumns(helpPriceGrid);

            FrameBidPriceHelp = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BorderColor = (Color)AppResource("AccentColor"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(FrameBidPriceHelp, 2);
            helpPriceGrid.Children.Add(FrameBidPriceHelp);

            askPriceHelpFrame = new Frame
            {
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                BorderColor = (Color)AppResource("AccentColor"),
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(askPriceHelpFrame, 3);
            helpPriceGrid.Children.Add(askPriceHelpFrame);

            helpGrid.Children.Add(helpPriceGrid);
            Resources.Add("HelpBudgetColor", new Style(typeof(Label)) { Setters = { new Setter { Property = Label.TextColorProperty, Value = AppResource("DangerColor") } } });
            Resources.Add("HelpOfferColor", new Style(typeof(Label)) { Setters = { new Setter { Property = Label.TextColorProperty, Value = AppResource("SuccessColor") } } });
            lblHelpBidOfferPrice = new Label { FontSize = 12 };
            lblHelpBidOfferMap = new Label { FontSize = 12 };
            var helpText = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { lblHelpBidOfferPrice, lblHelpBidOfferMap } };
            Grid.SetRow(helpText, 2);
            helpGrid.Children.Add(helpText);
            layoutHelp.Children.Add(helpGrid,
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width));

            imgPointFinger = new Image
            {
                Source = "@drawable/pointfinger",
                Aspect = Aspect.AspectFit,
                WidthRequest = 40,
                HeightRequest = 40
            };
            layoutHelp.Children.Add(imgPointFinger, Constraint.Constant(0));

            imgTapToBuySell = new Image
            {
                Source = "@drawable/taptobuysell",
                Aspect = Aspect.AspectFit,
                WidthRequest = 150,
                HeightRequest = 50
            };
            layoutHelp.Children.Add(imgTapToBuySell, Constraint.Constant(0));

            imgTapAnywhereToDismiss = new Image
            {
                Source = "@drawable/tapanywheretodismiss.png",
                Aspect = Aspect.AspectFit,
                WidthRequest = 150,
                HeightRequest = 50
            };
            layoutHelp.Children.Add(imgTapAnywhereToDismiss,
                xConstraint: Constraint.RelativeToParent(parent => parent.Width - 155),
                yConstraint: Constraint.RelativeToParent(parent => parent.Height - 40));

            imgTopOverlay = new Image
            {
                Source = "@drawable/instructional_background"
            };
            layoutHelp.Children.Add(imgTopOverlay,
                widthConstraint: Constraint.RelativeToParent(parent => parent.Width),
                heightConstraint: Constraint.RelativeToParent(parent => parent.Height));

            switchNeverShowAgain = new Switch
            {
                Margin = new Thickness(0)
            };
            layoutHelp.Children.Add(switchNeverShowAgain,
                yConstraint: Constraint.RelativeToParent(parent => parent.Height - 30));

            imgNeverShowAgain = new Image
            {
                Source = "@drawable/nevershowagain.png",
                Aspect = Aspect.AspectFit,
                WidthRequest = 100,
                HeightRequest = 50
            };
            layoutHelp.Children.Add(imgNeverShowAgain,
                xConstraint: Constraint.RelativeToView(switchNeverShowAgain, (parent, view) => view.X + 45),
                yConstraint: Constraint.RelativeToView(switchNeverShowAgain, (parent, view) => view.Y - 10));

            grdMarketMover.Children.Add(layoutHelp);

            Content = grdMarketMover;
        }

        private static object AppResource(string key)
        {
            return Application.Current.Resources[key];
        }

        /// <summary>
        /// Weights 1, 0.75, 1, 1, 0.75, 1 add up to 5.5. On a 330-wide grid the volume and price
        /// columns get 60 each and the frequency columns 45.
        /// </summary>
        private static void AddOrderBookColumns(Grid grid)
        {
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.75, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0.75, GridUnitType.Star) });
            grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
        }

        /// <summary>
        /// With no text the label stays empty; the sum labels are filled later by
        /// UpdateOrderBookInfo.
        /// </summary>
        private static Label CreateLabel(int column, Style style, string text = null)
        {
            var label = new Label { Style = style };
            if (text != null)
                label.Text = text;
            Grid.SetColumn(label, column);
            return label;
        }

        async void SwithNeverShowAgain_Toggled(object sender, ToggledEventArgs e)
        {
            // Toggling the switch in either direction, or a tap on the overlay, closes it. With
            // the switch on, the choice is kept and the overlay is not shown again.
            if (switchNeverShowAgain.IsToggled)
                CrossSettings.Current.AddOrUpdateValue(keyNeverShowOrderBookHelp, true);
            // Each child is hidden on its own as well, because OverlayFunction turns children on
            // one by one and any left visible would appear the next time layoutHelp is shown.
            layoutHelp.IsVisible = false;
            imgPointFinger.IsVisible = false;
            imgTapToBuySell.IsVisible = false;
            imgTapAnywhereToDismiss.IsVisible = false;
            switchNeverShowAgain.IsVisible = false;
            imgNeverShowAgain.IsVisible = false;
            imgTopOverlay.IsVisible = false;
        }

        /// <summary>
        /// Shows the book's rows and the sums of each side.
        /// </summary>
        public void UpdateOrderBookInfo(OrderBook orderBook)
        {
            var levels = orderBook.GetLevelsType2();
            // Clearing ItemsSource first makes the ListView rebind even when the rows compare equal.
            OrderBookListViewType2.ItemsSource = null;
            OrderBookListViewType2.ItemsSource = levels;
            // Null volumes and frequencies count as 0. "N0" prints with group separators and no
            // decimals, so 1234567 becomes "1,234,567" in an English culture.
            lblBidVolSum.Text = levels.Sum(level => level.BidVolume ?? 0).ToString("N0");
            lblAskVolSum.Text = levels.Sum(level => level.AskVolume ?? 0).ToString("N0");
            lblBidFreqSum.Text = levels.Sum(level => level.BidFrequency ?? 0).ToString("N0");
            lblAskFreqSum.Text = levels.Sum(level => level.AskFrequency ?? 0).ToString("N0");
        }

        /// <summary>
        /// If the overlay is hidden, Buy colours the bid frame and texts with DangerColor, shows
        /// the pointer and then the tap-to-buy image for 2 s each, and ends with the dismiss hint,
        /// switch and background. Sell colours the ask frame with SuccessColor and skips the timed
        /// images. If the overlay is already showing, only the hint, switch and background are
        /// shown again. On any path, the first tap ever stores "True" and hides the never-show
        /// switch, so that option appears from the second tap on.
        /// </summary>
        private async Task<bool> OverlayFunction(string bidOfferIndicator)
        {
            // After "never show again" the overlay stays hidden.
            if (CrossSettings.Current.Contains(keyNeverShowOrderBookHelp))
                return true;

            if (!layoutHelp.IsVisible)
            {
                switch (bidOfferIndicator)
                {
                    case "Buy":
                        layoutHelp.IsVisible = true;
                        // Setters[0] is the TextColor setter of the help style, read back as a
                        // Color; any other value gives transparent.
                        FrameBidPriceHelp.BorderColor = ((Style)this.Resources["HelpBudgetColor"]).Setters[0].Value as Color? ?? Color.Transparent;
                        lblHelpBidOfferMap.TextColor = ((Style)this.Resources["HelpBudgetColor"]).Setters[0].Value as Color? ?? Color.Transparent;
                        lblHelpBidOfferPrice.TextColor = ((Style)this.Resources["HelpBudgetColor"]).Setters[0].Value as Color? ?? Color.Transparent;
                        lblHelpBidOfferMap.Text = "Just tap on “Bid” Price to Buy.";
                        imgPointFinger.IsVisible = true;
                        await Task.Delay(2000);
                        imgPointFinger.IsVisible = false;
                        imgTapToBuySell.IsVisible = true;
                        await Task.Delay(2000);
                        imgTapToBuySell.IsVisible = false;
                        imgTapAnywhereToDismiss.IsVisible = true;
                        // The hint fills the overlay width left beside the two help labels: a
                        // 360-wide overlay with labels 200 and 50 wide gives 110.
                        imgTapAnywhereToDismiss.WidthRequest = layoutHelp.Width - lblHelpBidOfferMap.Width - lblHelpBidOfferPrice.Width;
                        imgTapAnywhereToDismiss.HeightRequest = layoutHelp.Height - 30;

                        switchNeverShowAgain.IsVisible = true;
                        imgNeverShowAgain.IsVisible = true;
                        imgTopOverlay.IsVisible = true;
                        lblHelpBidOfferPrice.FontFamily = "DINRoundProMedium";
                        lblHelpBidOfferMap.FontFamily = "DINRoundProMedium";

                        // The setting is stored as a string; missing or empty counts as "False",
                        // and Convert.ToBoolean reads "True"/"False" case-insensitively.
                        var tappedBeforeBuy = CrossSettings.Current.GetValueOrDefault(keyIsOrderBookTappedByUser, null);
                        if (string.IsNullOrEmpty(tappedBeforeBuy))
                            tappedBeforeBuy = false.ToString();

                        if (!Convert.ToBoolean(tappedBeforeBuy))
                        {
                            CrossSettings.Current.AddOrUpdateValue(keyIsOrderBookTappedByUser, true.ToString());
                            switchNeverShowAgain.IsVisible = false;
                            imgNeverShowAgain.IsVisible = false;
                        }
                        break;

                    case "Sell":
                        layoutHelp.IsVisible = true;
                        askPriceHelpFrame.BorderColor = ((Style)this.Resources["HelpOfferColor"]).Setters[0].Value as Color? ?? Color.Transparent;
                        lblHelpBidOfferMap.TextColor = ((Style)this.Resources["HelpOfferColor"]).Setters[0].Value as Color? ?? Color.Transparent;
                        lblHelpBidOfferPrice.TextColor = ((Style)this.Resources["HelpOfferColor"]).Setters[0].Value as Color? ?? Color.Transparent;
                        lblHelpBidOfferMap.Text = "Just tap on “Ask” Price to Sell.";
                        imgTapAnywhereToDismiss.IsVisible = true;
                        imgTapAnywhereToDismiss.HeightRequest = layoutHelp.Height - 30;

                        switchNeverShowAgain.IsVisible = true;
                        imgNeverShowAgain.IsVisible = true;
                        imgTopOverlay.IsVisible = true;
                        lblHelpBidOfferPrice.FontFamily = "DINRoundProMedium";
                        lblHelpBidOfferMap.FontFamily = "DINRoundProMedium";

                        var tappedBeforeSell = CrossSettings.Current.GetValueOrDefault(keyIsOrderBookTappedByUser, null);
                        if (string.IsNullOrEmpty(tappedBeforeSell))
                            tappedBeforeSell = false.ToString();

                        if (!Convert.ToBoolean(tappedBeforeSell))
                        {
                            CrossSettings.Current.AddOrUpdateValue(keyIsOrderBookTappedByUser, true.ToString());
                            switchNeverShowAgain.IsVisible = false;
                            imgNeverShowAgain.IsVisible = false;
                        }
                        break;
                }
            }
            else
            {
                // The overlay is already open from an earlier tap, so the timed pointer steps and
                // recolouring are skipped.
                imgTapAnywhereToDismiss.IsVisible = true;
                imgTapAnywhereToDismiss.WidthRequest = layoutHelp.Width - lblHelpBidOfferMap.Width - lblHelpBidOfferPrice.Width;
                imgTapAnywhereToDismiss.HeightRequest = layoutHelp.Height - 30;

                switchNeverShowAgain.IsVisible = true;
                imgNeverShowAgain.IsVisible = true;
                imgTopOverlay.IsVisible = true;

                switch (bidOfferIndicator)
                {
                    case "Buy":
                        var tappedBeforeBuy = CrossSettings.Current.GetValueOrDefault(keyIsOrderBookTappedByUser, null);
                        if (string.IsNullOrEmpty(tappedBeforeBuy))
                            tappedBeforeBuy = false.ToString();

                        lblHelpBidOfferPrice.FontFamily = "DINRoundProMedium";
                        lblHelpBidOfferMap.FontFamily = "DINRoundProMedium";

                        if (!Convert.ToBoolean(tappedBeforeBuy))
                        {
                            CrossSettings.Current.AddOrUpdateValue(keyIsOrderBookTappedByUser, true.ToString());
                            switchNeverShowAgain.IsVisible = false;
                            imgNeverShowAgain.IsVisible = false;
                        }
                        break;

                    case "Sell":
                        var tappedBeforeSell = CrossSettings.Current.GetValueOrDefault(keyIsOrderBookTappedByUser, null);
                        if (string.IsNullOrEmpty(tappedBeforeSell))
                            tappedBeforeSell = false.ToString();

                        lblHelpBidOfferPrice.FontFamily = "DINRoundProMedium";
                        lblHelpBidOfferMap.FontFamily = "DINRoundProMedium";

                        if (!Convert.ToBoolean(tappedBeforeSell))
                        {
                            CrossSettings.Current.AddOrUpdateValue(keyIsOrderBookTappedByUser, true.ToString());
                            switchNeverShowAgain.IsVisible = false;
                            imgNeverShowAgain.IsVisible = false;
                        }
                        break;
                }

            }

            return true;
        }

        /// <summary>
        /// A tapped bid price buys and an ask price sells at that price; the help overlay shows
        /// what the tap does.
        /// </summary>
        private void OrderBookLevelCellType2_BidPriceClicked(object sender, OrderButtonEventArgs e)
        {
            // A null price leaves the help label's text null. OverlayFunction is not awaited, so
            // the order dialog opens straight away while the overlay's timed steps continue.
            lblHelpBidOfferPrice.Text = e.Price?.ToString();
            OverlayFunction("Buy");
            OrderBookView.OpenOrderDialog(Navigation, OrderAction.Buy, StockId, e.Price);
        }

        private void OrderBookLevelCellType2_AskPriceClicked(object sender, OrderButtonEventArgs e)
        {
            lblHelpBidOfferPrice.Text = e.Price?.ToString();
            OverlayFunction("Sell");
            OrderBookView.OpenOrderDialog(Navigation, OrderAction.Sell, StockId, e.Price);
        }

        /// <summary>
        /// Null means no stock: the feed requests nothing and OnAppearing returns at once.
        /// </summary>
        public StockId? StockId
        {
            get => (StockId?)GetValue(StockIdProperty);
            set => SetValue(StockIdProperty, value);
        }

        /// <summary>
        /// The StockId CLR property reads and writes this bindable property, so a binding and
        /// SetStock set the same stock.
        /// </summary>
        public static readonly BindableProperty StockIdProperty = BindableProperty.Create(propertyName: "StockId", returnType: typeof(StockId?), declaringType: typeof(OrderBookViewType2), defaultValue: default(StockId?), defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Created once in the constructor and reused across every start and stop of the client.
        /// </summary>
        class ClientState
        {
            public POST.Stores.ThrottledDispatcher<OrderBook, OrderBookMessage> ThrottledDispatcher { get; set; }
        }

        /// <summary>
        /// Handlers are attached only when a cell is created; with RecycleElement, reused cells
        /// keep them and just receive new binding contexts.
        /// </summary>
        private DataTemplate CreateOrderBookLevelTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new CompleteBookViewCell();
                cell.BidPriceClicked += OrderBookLevelCellType2_BidPriceClicked;
                cell.AskPriceClicked += OrderBookLevelCellType2_AskPriceClicked;
                return cell;
            });
        }
    }

}
