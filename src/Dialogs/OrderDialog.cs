/*
 * Runs a popup order ticket for buying or selling one stock. It streams that stock's quote and
 * order book from a DataFeedClient into the shared Store, shows the book beside a form of price,
 * volume, total, board and expiry, and sends the order through AthenaClient. Each step replaces
 * the page's Content with a freshly built view: the form, the price selector, a volume or total
 * editor, the confirmation, the result or an error. Price, Lot, marketType and orderExpiry live on
 * the instance, and the long-lived labels, entries and list are placed into each rebuilt tree. The
 * feed client and both Store subscriptions start in the constructor and are torn down in
 * OnDisappearing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using POST.Constants;
using POST.DataSources;
using POST.DataSources.AthenaMessages.Responses;
using POST.DataSources.DataFeedMessages;
using POST.DataSources.DataFeedRequests;
using POST.DataSources.RemarksMessages.Requests;
using POST.DataSources.RemarksMessages.Responses;
using POST.Extensions;
using POST.Models;
using POST.Models.Primitives;
using POST.Pages;
using POST.Services;
using POST.ViewCells;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using static System.Math;
using static POST.Constants.Colors;
using Button = Xamarin.Forms.Button;
using Color = Xamarin.Forms.Color;
using Grid = Xamarin.Forms.Grid;
using Label = Xamarin.Forms.Label;
using ListView = Xamarin.Forms.ListView;
using ScrollView = Xamarin.Forms.ScrollView;
using StackLayout = Xamarin.Forms.StackLayout;
using TapGestureRecognizer = Xamarin.Forms.TapGestureRecognizer;
using TextAlignment = Xamarin.Forms.TextAlignment;

namespace POST.Dialogs
{
    public partial class OrderDialog : PopupPage
    {
        /// <summary>
        /// Step count handed to Centre.Spread both when the price ladder rows are built and when
        /// the ladder's scroll offset is worked out. The two calls must use the same value, or the
        /// counted rows would not match the shown ones.
        /// </summary>
        private const int PRICE_SPREAD_STEPS = 20;
        /// <summary>
        /// Fixed height of the ScrollView that holds the price ladder. Rows beyond it are reached
        /// by scrolling.
        /// </summary>
        private const int PRICE_SELECTOR_HEIGHT = 280;

        /// <summary>
        /// Set only in the constructor, which accepts only Buy or Sell. The NotImplementedException
        /// defaults in the switches on it therefore cannot be reached through this class.
        /// </summary>
        public OrderAction Action { get; }

        /// <summary>
        /// When true, the first StockQuoteMessage replaces Price with the feed's last price, and
        /// also replaces a zero OpenPrice. This only happens while no confirm has been attempted.
        /// </summary>
        public bool PriceUnsure { get; private set; }

        public StockId StockId { get; }
        /// <summary>
        /// Starts as the constructor argument. It is filled from the first quote's previous close
        /// only when it was passed as 0 and PriceUnsure is set.
        /// </summary>
        public decimal OpenPrice { get; private set; }
        /// <summary>
        /// The limit price sent with the order and multiplied into every total as Price ×
        /// Lot.Shares. It is changed by the ladder, the typed entry, the limit rows, an order-book
        /// tap or the first quote.
        /// </summary>
        public decimal Price { get; private set; }
        /// <summary>
        /// Volume in lots. Every change in this class assigns a new Lot built with SharesPerLot,
        /// and Lot.Shares is what the totals multiply by.
        /// </summary>
        public Lot Lot { get; private set; }
        public long SharesPerLot { get; }
        /// <summary>
        /// Board sent with the order via ToString(). It starts from the stock id and is switched by
        /// tapping the RG or TN label.
        /// </summary>
        public MarketType marketType { get; set; }
        /// <summary>
        /// Cast to int for the order request. The constructor forces SESSION when the stock's board
        /// is TN.
        /// </summary>
        public OrderExpiry orderExpiry { get; set; } = OrderExpiry.DAY;

        /// <summary>
        /// Filled in the background by GetRemarks. It stays null if that call fails or times out.
        /// </summary>
        private RemarksResponse remarksResponse;

        /// <summary>
        /// The three editors are built once and reused by every editor view. GetEntryView and
        /// GetVolumeEntryView_Buy clear their text each time one is shown.
        /// </summary>
        private Entry entryPrice;
        private Entry entryTotal;
        private Entry entryVolume;
        /// <summary>
        /// Value labels on the main form. Each GetFormView call places them into the new tree and
        /// rewrites their text from Price and Lot, while the quote handler and order-book taps
        /// update them in place between rebuilds.
        /// </summary>
        private Label lblPrice;
        private Label lblTotal;
        private Label lblVolume;
        private Label lblStockCode;
        private ListView OrderBookListView;
        bool _timerRunning;
        /// <summary>
        /// Set once the order book first shows a level with a price, so the automatic centring
        /// scroll in the subscription runs only that one time.
        /// </summary>
        bool hasScrolled;
        bool isVisible;
        /// <summary>
        /// True until the first quote has filled the price for an unsure ticket; the quote handler
        /// clears it.
        /// </summary>
        bool isFirst;
        /// <summary>
        /// Set by CheckOrderValid on any confirm attempt, valid or not. From then on incoming
        /// quotes no longer overwrite Price.
        /// </summary>
        bool hasOrdered;
        /// <summary>
        /// The levels the list currently shows. GetFormView uses it to re-centre the list on the
        /// tenth level after a rebuild, and it stays null until the first book arrives.
        /// </summary>
        private IList<OrderBookLevelTwoColumn> lstOrderBookLevelTwoColumn;
        /// <summary>
        /// Board and expiry toggles on the form. The result view also shows the chosen one of each,
        /// inside a disabled grid.
        /// </summary>
        private Label lblRG;
        private Label lblTN;
        private Label lblDay;
        private Label lblSession;
        /// <summary>
        /// The three labels stack in one grid to draw the confirmation check box.
        /// SetLabelCheckedDontShow shows the two blank ones together or the checked one alone.
        /// </summary>
        private Label lblCheckedBoxBlankBlack;
        private Label lblCheckedBoxBlankWhite;
        private Label lblCheckedBoxChecked;
        /// <summary>
        /// The "Don't show this again" choice. It only reaches the app setting when CONFIRM is
        /// pressed on the confirmation view.
        /// </summary>
        private bool isChecked;
        /// <summary>
        /// Sum of AvailableVolumeLot over the portfolio rows for this stock code, from the last
        /// fetch that found any. A later fetch that finds nothing or fails leaves the old value in
        /// place.
        /// </summary>
        private decimal availableLot;


        /// <summary>
        /// Heading word shown at the top of every view this dialog builds.
        /// </summary>
        private string GetTitle()
        {
            switch (Action)
            {
                case OrderAction.Buy: return "BUY";
                case OrderAction.Sell: return "SELL";
                default: throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Buy uses LoseBackground and Sell uses GainBackground. The same colour tints title bars,
        /// the chosen board and expiry labels, and the CONFIRM and See Order List buttons.
        /// </summary>
        private Color GetTitleBackgroundColor()
        {
            switch (Action)
            {
                case OrderAction.Buy: return Constants.Colors.LoseBackground;
                case OrderAction.Sell: return Constants.Colors.GainBackground;
                default: throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Background of the live price box in the title bar: the bid colour for buys, the ask
        /// colour for sells.
        /// </summary>
        private Color GetPriceBackgroundColor()
        {
            switch (Action)
            {
                case OrderAction.Buy: return Constants.Colors.BidBackground_WhiteTheme;
                case OrderAction.Sell: return Constants.Colors.AskBackground_WhiteTheme;
                default: throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Owns the feed client's life. StartClient is called at the end of feed setup in the
        /// constructor and StopClient in OnDisappearing.
        /// </summary>
        private DataFeedClientStateManager<ClientState> _clientStateManager;
        /// <summary>
        /// Holds both Store subscriptions made in the constructor, so OnDisappearing can dispose
        /// them together.
        /// </summary>
        private readonly ICollection<IDisposable> _observers;

        /// <summary>
        /// Title-bar labels for the live price and change. Only UpdateTitleView writes their text
        /// and colour.
        /// </summary>
        private Label StockPriceLabel, StockChangeGlyphLabel, StockChangePercentLabel, StockChangePointLabel;
        /// <summary>
        /// Quick-add buttons, built once in the constructor and placed into whichever volume view
        /// is shown.
        /// </summary>
        private Button BtnPlus5Vol, BtnPlus10Vol, BtnPlus25Vol, BtnPlus50Vol, BtnPlus100Vol, BtnPlus500Vol;

        /// <summary>
        /// Sets up state and every reused control, starts the feed and the Store subscriptions,
        /// then shows the main form. volNet is the starting lot count and defaults to 0, which
        /// CheckOrderValid refuses until a volume is set.
        /// </summary>
        public OrderDialog(OrderAction action, StockId stockId, decimal openPrice, decimal price, bool priceUnsure, long sharesPerLot, decimal volNet = 0)
        {
            // Arms the one-time price fill that the first quote performs when PriceUnsure is set.
            isFirst = true;
            _observers = new List<IDisposable>();
            // Rejects any action other than Buy or Sell before any control, client or subscription
            // is created.
            switch (action)
            {
                case OrderAction.Buy:
                case OrderAction.Sell:
                    Action = action;
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(action));
            }
            StockId = stockId;
            OpenPrice = openPrice;
            Price = price;
            PriceUnsure = priceUnsure;
            // Built from the sharesPerLot parameter because the SharesPerLot property is assigned
            // only on the next line.
            Lot = new Lot(volNet, sharesPerLot);
            SharesPerLot = sharesPerLot;
            marketType = stockId.MarketType;
            // TN stocks start with SESSION expiry, and other boards keep the DAY default.
            // Switching board later by tap does not touch the expiry.
            if (marketType == MarketType.TN)
            {
                orderExpiry = OrderExpiry.SESSION;
            }

            lblRG = new Xamarin.Forms.Label
            {
                Text = "RG",
                FontSize = 13,
                WidthRequest = 58,

                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],

                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
            };
            // A board or expiry tap only updates the field and recolours the four toggle labels
            // through setLblMarket; the form itself is not rebuilt.
            lblRG.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    marketType = MarketType.RG;
                    setLblMarket();
                })
            });

            lblTN = new Xamarin.Forms.Label
            {
                Text = "TN",
                WidthRequest = 58,
                FontSize = 13,

                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],

                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
            };
            lblTN.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    marketType = MarketType.TN;
                    setLblMarket();
                })
            });

            lblDay = new Xamarin.Forms.Label
            {
                Text = "Day",
                FontSize = 13,
                WidthRequest = 58,

                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],

                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
            };
            lblDay.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    orderExpiry = OrderExpiry.DAY;
                    setLblMarket();
                })
            });

            lblSession = new Xamarin.Forms.Label
            {
                Text = "Session",
                FontSize = 13,
                WidthRequest = 58,

                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],

                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
            };
            lblSession.GestureRecognizers.Add(new Xamarin.Forms.TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    orderExpiry = OrderExpiry.SESSION;
                    setLblMarket();
                })
            });

            // The check-box labels must exist before SetLabelCheckedDontShow runs below.
            lblCheckedBoxBlankBlack = new Xamarin.Forms.Label
            {
                Text = "\uf0c8",

                FontFamily = (OnPlatform<string>)Application.Current.Resources["FontAwesomeProSolid"],
                FontSize = 15,
                TextColor = Xamarin.Forms.Color.Black,

                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
            };
            lblCheckedBoxBlankWhite = new Label
            {
                Text = "\uf0c8",

                FontFamily = (OnPlatform<string>)Application.Current.Resources["FontAwesomeProSolid"],
                FontSize = 12,
                TextColor = Xamarin.Forms.Color.White,

                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,

                Margin = new Thickness(0.2, 0.2, 0, 0.2)
            };
            lblCheckedBoxChecked = new Xamarin.Forms.Label
            {
                Text = "\uf14a",

                FontFamily = (OnPlatform<string>)Application.Current.Resources["FontAwesomeProSolid"],
                FontSize = 15,
                TextColor = Constants.Colors.Accent,

                HorizontalOptions = Xamarin.Forms.LayoutOptions.Center,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
            };

            // Sets the initial check-box state. setLblMarket after it needs all four toggle labels
            // created above, or it would dereference null.
            SetLabelCheckedDontShow();
            setLblMarket();

            // entryPrice gets its ReturnCommand only in GetPriceSelectorView. That method also
            // builds the priceRange its validation in Entry_TextChanged reads.
            entryPrice = new Xamarin.Forms.Entry
            {
                Placeholder = "Price",
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],

                TextColor = Colors.PageTextDialogColor,
                PlaceholderColor = Colors.FieldNameColor,

                Keyboard = Xamarin.Forms.Keyboard.Numeric,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
            };
            // Recolours the typed price while it would be refused; empty text counts as valid.
            entryPrice.TextChanged += Entry_TextChanged;

            // Total editor: on Go or OK it turns an amount in IDR into a whole number of lots at
            // the current Price.
            entryTotal = new Xamarin.Forms.Entry
            {
                Placeholder = "Total",
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                Keyboard = Xamarin.Forms.Keyboard.Numeric,

                TextColor = Colors.PageTextDialogColor,
                PlaceholderColor = Colors.FieldNameColor,

                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                ReturnType = Xamarin.Forms.ReturnType.Go,
                ReturnCommand = new Command(arg =>
                {
                    // arg is the Entry itself. ReturnCommandParameter is set to it below, and the
                    // OK button in GetEntryView passes it as CommandParameter.
                    if (arg is Xamarin.Forms.Entry entryToTal)
                    {
                        if (string.IsNullOrWhiteSpace(entryToTal.Text))
                        {
                            DependencyService.Get<IToastMessage>().Show("Please enter total.");

                        }
                        else if (decimal.TryParse(entryToTal.Text, out decimal total))
                        {
                            // Only whole amounts of at least 1 pass, and Price must be non-zero
                            // because decimal division by zero throws. For example, 1,000,000 with
                            // SharesPerLot 100 and Price 1,250 gives floor(1,000,000 / 100 /
                            // 1,250) = 8 lots, while 999,999 gives floor(7.99999) = 7.
                            if (total >= 1 && decimal.Remainder(total, 1) == 0)
                            {
                                // Rounding down keeps the lots' cost, before fees, at or under the
                                // typed total.
                                Lot = new Lot(Math.Floor(total / SharesPerLot / Price), SharesPerLot);
                                // Rebuilding the form is what shows the new volume and total,
                                // since their labels read Lot when the tree is built.
                                Content = GetFormView();
                            }
                            else
                            {
                                DependencyService.Get<IToastMessage>().Show("Invalid total.");
                            }
                        }
                        else
                        {
                            DependencyService.Get<IToastMessage>().Show("Invalid total.");
                        }
                    }
                }),
            }.Apply(it =>
            {
                it.TextChanged += Entry_TextChanged;
                it.ReturnCommandParameter = it;
            });
            // Volume editor in lots, shared by the buy, sell and plain volume views.
            entryVolume = new Xamarin.Forms.Entry
            {
                Placeholder = "1",
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,

                PlaceholderColor = Colors.FieldNameColor,
                Keyboard = Xamarin.Forms.Keyboard.Numeric,
                TextColor = Colors.PageTextDialogColor,
                ReturnType = Xamarin.Forms.ReturnType.Go,
                ReturnCommand = new Command(arg =>
                {
                    if (arg is Xamarin.Forms.Entry entry)
                    {
                        // An empty entry means one lot, matching the placeholder.
                        if (string.IsNullOrWhiteSpace(entry.Text))
                        {
                            Lot = new Lot(1, SharesPerLot);
                            Content = GetFormView();
                        }
                        else if (decimal.TryParse(entry.Text, out decimal lot))
                        {
                            // Only whole numbers of at least 1 pass. Input such as "2.5" or "0"
                            // shows the toast and leaves Lot as it was.
                            if (lot >= 1 && decimal.Remainder(lot, 1) == 0)
                            {
                                Lot = new Lot(lot, SharesPerLot);
                                Content = GetFormView();
                            }
                            else
                            {
                                DependencyService.Get<IToastMessage>().Show("Invalid volume.");
                            }
                        }
                        else
                        {
                            DependencyService.Get<IToastMessage>().Show("Invalid volume.");
                        }
                    }
                }),
            }.Apply(it =>
            {
                it.TextChanged += Entry_TextChanged;
                it.ReturnCommandParameter = it;
            });

            // The three value labels keep a 36-unit right margin so the unit labels placed after
            // them in the same grid stay visible.
            lblPrice = new Xamarin.Forms.Label
            {
                Margin = new Thickness(0, 0, 36, 0),
                HorizontalOptions = Xamarin.Forms.LayoutOptions.End,
                TextColor = Colors.PageTextDialogColor,
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
            };
            lblVolume = new Xamarin.Forms.Label
            {
                Margin = new Thickness(0, 0, 36, 0),
                HorizontalOptions = Xamarin.Forms.LayoutOptions.End,
                TextColor = Colors.PageTextDialogColor,
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
            };
            lblTotal = new Xamarin.Forms.Label
            {
                Margin = new Thickness(0, 0, 36, 0),
                HorizontalOptions = Xamarin.Forms.LayoutOptions.End,
                TextColor = Colors.PageTextDialogColor,
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
            };

            // Title-bar labels, laid out once here and refreshed by UpdateTitleView on each stock
            // update.
            StockPriceLabel = new Xamarin.Forms.Label
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],

                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                FontSize = 15
            };
            StockChangeGlyphLabel = new Xamarin.Forms.Label
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["FontAwesomeProSolid"],
                FontSize = 13,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.End,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center
            };
            StockChangePointLabel = new Xamarin.Forms.Label
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                FontSize = 13,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.End,
                VerticalOptions = Xamarin.Forms.LayoutOptions.End
            };
            StockChangePercentLabel = new Xamarin.Forms.Label
            {
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                FontSize = 13,
                HorizontalOptions = Xamarin.Forms.LayoutOptions.End,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Start
            };

            // Tapping outside does not close the ticket; only its own buttons pop it.
            CloseWhenBackgroundIsClicked = false;
            Animation = new ScaleAnimation
            {
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,
                ScaleIn = 1.2,
                ScaleOut = 0.8,
                DurationIn = 400,
                DurationOut = 300,
                EasingIn = Xamarin.Forms.Easing.SinOut,
                EasingOut = Xamarin.Forms.Easing.SinIn,
                HasBackgroundAnimation = true
            };

            // RecycleElement reuses cells as rows scroll. The IsRefreshing spinner set below stays
            // on until the subscription sees a level with a price.
            OrderBookListView = new Xamarin.Forms.ListView(ListViewCachingStrategy.RecycleElement)
            {
                BackgroundColor = Constants.Colors.PageBackgroundDialogColor,
                RowHeight = 30
            };
            OrderBookListView.ItemTemplate = new DataTemplate(() => new OrderBookLevelTwoColumnCell());
            // A tap on a priced level copies that level's price into the order.
            OrderBookListView.ItemTapped += OrderBookListView_ItemTapped;
            OrderBookListView.IsRefreshing = true;

            // Code label on the main form; the stock's TextDecoration is applied below if the
            // stock is in the store.
            lblStockCode = new Xamarin.Forms.Label
            {
                Text = StockId.Code,
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                Margin = new Thickness(0, 0, 10, 0),
                TextColor = Constants.Colors.PageTextDialogColor,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
            };

            // Clears the shared order-book store for this stock and seeds its Previous before the
            // feed starts. GetPriceSelectorView reads that Previous to build the limits.
            Store.OrderBookTwoColumn.Clear(StockId);
            // When the stock is not in the store, stock stays null, so both the seed and the text
            // decoration are skipped.
            if (Store.StockById.GetState().TryGetValue(StockId, out var stock))
            {
                if (stock.Previous.HasValue)
                {
                    Store.OrderBookTwoColumn.SetPrevious(stock.Previous.Value);
                }
            }
            if (stock != null)
            {
                lblStockCode.TextDecorations = stock.TextDecoration;
            }
            // The ClientState holds one ThrottledDispatcher that batches OrderBookMessages into
            // Store.OrderBookTwoColumn.BatchUpdate, with one- and two-second intervals. The lambda
            // builds a fresh DataFeedClient bound to that state.
            _clientStateManager = new DataFeedClientStateManager<ClientState>(
                new ClientState
                {
                    ThrottledDispatcher = new ThrottledDispatcher<OrderBook, OrderBookMessage>(
                        Store.OrderBookTwoColumn,
                        messages => Store.OrderBookTwoColumn.BatchUpdate(messages),
                        TimeSpan.FromSeconds(1),
                        TimeSpan.FromSeconds(2))
                },
                state =>
                {
                    var client = new DataFeedClient();
                    // Each connection subscribes to the quote first and then to the order book for
                    // this stock.
                    client.Connected += async sender =>
                    {
                        await sender.SendAsync(new SubscribeStockQuoteRequest(StockId));
                        await sender.SendAsync(new SubscribeOrderBookRequest(StockId));
                    };
                    client.DataReceived += (sender, arg) =>
                    {
                        switch (arg.Message)
                        {
                            case StockQuoteMessage quoteMessage:
                                // Only the first quote fills the price, and only while the price
                                // was passed as unsure and no confirm has been tried.
                                if (PriceUnsure && isFirst && !hasOrdered)
                                {
                                    if (OpenPrice == 0)
                                    {
                                        // Previous.Value throws if the quote has no value.
                                        OpenPrice = quoteMessage.Previous.Value;
                                    }
                                    // Before the stock's first trade the quote has no last
                                    // price, and the previous close stands for it.
                                    Price = quoteMessage.Last ?? quoteMessage.Previous.Value;
                                    // Written directly because the form is not rebuilt here. Total
                                    // follows Price × Lot.Shares, e.g. 1,250 × 500 shares =
                                    // 625,000.
                                    lblPrice.Text = string.Format("{0:N0}", Price);
                                    lblTotal.Text = string.Format("{0:N0}", Price * Lot.Shares.Value);
                                    isFirst = false;

                                }
                                // Every quote, first or not, goes into the stock store, which
                                // drives the title bar through the subscription below.
                                Store.StockById.UpdateQuotes(new List<StockQuoteMessage> { quoteMessage });
                                break;
                            case OrderBookMessage orderBook:
                                // Book messages go through the dispatcher rather than straight to
                                // the store.
                                state.ThrottledDispatcher.Dispatch(orderBook);
                                break;
                        }
                    };
                    // The connect is queued on the main thread and not awaited, so the client is
                    // returned before it is connected.
                    Device.BeginInvokeOnMainThread(async () => await client.ConnectAsync());
                    return client;
                });
            // Starting the client is the last step of feed setup; the Connected handler above
            // sends the subscriptions once it connects.
            _clientStateManager.StartClient();

            // Watches the stock store for this stock and skips snapshots without it. Each update
            // pushes the last-or-previous price and the previous close into the order-book store,
            // then refreshes the title bar.
            _observers.Add(
                Store.StockById
                    .Select(stockById => stockById.TryGetValue(StockId, out var updatedStock) ? updatedStock : null)
                    .Where(updatedStock => updatedStock != null)
                    .Subscribe(updatedStock =>
                    {
                        if (updatedStock.LastOrPrevious.HasValue)
                        {
                            Store.OrderBookTwoColumn.SetLastPrice(updatedStock.LastOrPrevious.Value);
                        }
                        if (updatedStock.Previous.HasValue)
                        {
                            Store.OrderBookTwoColumn.SetPrevious(updatedStock.Previous.Value);
                        }
                        UpdateTitleView(updatedStock);
                    }));
            // Re-reads the two-column levels on each order-book change. The DistinctUntilChanged
            // key joins "price/volume" per level with spaces, e.g. "1000/50 1005/20", so the list
            // is only replaced when a price or volume actually changes.
            _observers.Add(
                Store.OrderBookTwoColumn
                    .Select(orderBook => orderBook.GetLevelsTwoColumn(10))
                    .DistinctUntilChanged(levels => string.Join(" ", levels.Select(level => $"{level.Price}/{level.Volume}")))
                    .Subscribe(levels => Device.BeginInvokeOnMainThread(() =>
                    {
                        // Kept so GetFormView can restore the scroll position after each rebuild.
                        lstOrderBookLevelTwoColumn = levels;
                        OrderBookListView.ItemsSource = levels;
                        // Until some level has a price, the spinner keeps running and nothing
                        // scrolls. The first priced book stops the spinner and centres the tenth
                        // level once.
                        if (levels.Any(level => level.Price != null))
                        {
                            OrderBookListView.IsRefreshing = false;
                            if (!hasScrolled) OrderBookListView.ScrollTo(levels[9], ScrollToPosition.Center, false);
                            hasScrolled = true;
                        }
                    })));

            // Each quick-add button calls AddVolume with its own step: 5, 10, 25, 50, 100 or 500
            // lots.
            BtnPlus5Vol = new Xamarin.Forms.Button
            {
                Text = "+5",
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                BackgroundColor = Constants.Colors.Add1Color,
                Command = new Command(() =>
                {
                    AddVolume(5);
                })
            };
            BtnPlus10Vol = new Xamarin.Forms.Button
            {
                Text = "+10",
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                BackgroundColor = Constants.Colors.Add2Color,
                Command = new Command(() =>
                {
                    AddVolume(10);
                })
            };
            BtnPlus25Vol = new Xamarin.Forms.Button
            {
                Text = "+25",
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                BackgroundColor = Constants.Colors.Add3Color,
                Command = new Command(() =>
                {
                    AddVolume(25);
                })
            };
            BtnPlus50Vol = new Xamarin.Forms.Button
            {
                Text = "+50",
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                BackgroundColor = Constants.Colors.Add4Color,
                Command = new Command(() =>
                {
                    AddVolume(50);
                })
            };
            BtnPlus100Vol = new Xamarin.Forms.Button
            {
                Text = "+100",
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                BackgroundColor = Constants.Colors.Add5Color,
                Command = new Command(() =>
                {
                    AddVolume(100);
                })
            };
            BtnPlus500Vol = new Xamarin.Forms.Button
            {
                Text = "+500",
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                TextColor = Xamarin.Forms.Color.Black,
                VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                BackgroundColor = Constants.Colors.Add6Color,
                Command = new Command(() =>
                {
                    AddVolume(500);
                })
            };
            // GetRemarks runs unawaited, so the form is shown immediately.
            GetRemarks();
            Content = GetFormView();
        }
        /// <summary>
        /// Fetches remarks for the stock code with a 10-second token. Any failure, including a
        /// timeout, is swallowed and leaves remarksResponse unchanged.
        /// </summary>
        async void GetRemarks()
        {
            try
            {
                var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                remarksResponse = await RemarksClient.Default.GetRemarksAsync(StockId.Code, cts.Token);
            }
            catch { }

        }
        /// <summary>
        /// Adds addVol lots to whatever the volume entry holds. For example, "3" plus 5 gives 8, an
        /// empty entry gives 5, and "0" or "2.5" restart from 5. It updates Lot and the entry text
        /// but does not rebuild the form.
        /// </summary>
        void AddVolume(decimal addVol)
        {
            // An empty entry starts counting from zero.
            if (string.IsNullOrWhiteSpace(entryVolume.Text))
            {
                Lot = new Lot(addVol, SharesPerLot);
            }
            else if (decimal.TryParse(entryVolume.Text, out decimal lot))
            {
                // A parsed but invalid value, such as 0 or a fraction, is discarded rather than
                // rounded.
                if (lot >= 1 && decimal.Remainder(lot, 1) == 0)
                {
                    Lot = new Lot(lot + addVol, SharesPerLot);

                }
                else
                {
                    Lot = new Lot(addVol, SharesPerLot);
                }
            }
            else
            {
                // Unparseable text keeps the previous Lot; the line below then replaces the text
                // with that lot.
                DependencyService.Get<IToastMessage>().Show("Invalid volume.");
            }
            // Writing the text fires Entry_TextChanged, which recolours the entry for the new
            // value.
            entryVolume.Text = Lot.Value.ToString();
        }

        /// <summary>
        /// Shows the two blank labels when unchecked, or the checked label alone when checked.
        /// </summary>
        private void SetLabelCheckedDontShow()
        {
            if (isChecked)
            {
                lblCheckedBoxBlankBlack.IsVisible = false;
                lblCheckedBoxBlankWhite.IsVisible = false;
                lblCheckedBoxChecked.IsVisible = true;
            }
            else
            {
                lblCheckedBoxBlankBlack.IsVisible = true;
                lblCheckedBoxBlankWhite.IsVisible = true;
                lblCheckedBoxChecked.IsVisible = false;
            }
        }

        /// <summary>
        /// Only flips the flag; SetLabelCheckedDontShow must follow to update the glyphs.
        /// </summary>
        private void ChangeSettingDontShow()
        {
            isChecked = !isChecked;
        }

        /// <summary>
        /// Builds a new main form tree on each call. The long-lived labels, entries and list are
        /// placed into it, and their texts are re-read from Price and Lot here, so a change to
        /// those fields shows once the result is assigned to Content.
        /// </summary>
        private View GetFormView(double translationX = 0)
        {
            return new StackLayout()
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Colors.PageBackgroundDialogColor,
                WidthRequest = 320,
                Spacing = 0,
                TranslationX = translationX,
                Children =
                {
                    new StackLayout()
                    {
                        // Title bar in the action's colour, with the heading on the left and the
                        // live price box on the right.
                        BackgroundColor = GetTitleBackgroundColor(),
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 10,
                        Children =
                        {
                            new StackLayout()
                            {
                                Padding = new Thickness(10),
                                Children =
                                {
                                    new Label()
                                    {
                                        Text = GetTitle(),
                                        FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                        FontSize = 15,
                                        TextColor = Color.White
                                    },
                                    new Label()
                                    {
                                        Text = "Order Confirmation",
                                        FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                        FontSize = 15,
                                        TextColor = Color.White
                                    }
                                }
                            },
                            new Grid()
                            {
                                Margin = new Thickness(10),
                                BackgroundColor = Color.White,
                                HorizontalOptions = LayoutOptions.EndAndExpand,
                                Children =
                                {
                                    new StackLayout()
                                    {
                                        // Live price box: the price label, then a two-row grid
                                        // with the change glyph and points above the percent.
                                        Spacing = 10,
                                        Padding = new Thickness(4),
                                        BackgroundColor = GetPriceBackgroundColor(),
                                        Orientation = StackOrientation.Horizontal,
                                        Children =
                                        {
                                            StockPriceLabel,
                                            new Grid()
                                            {
                                                RowSpacing = 0,
                                                VerticalOptions = LayoutOptions.Center,
                                                RowDefinitions =
                                                {
                                                    new RowDefinition() {
                                                        Height = GridLength.Star
                                                    },
                                                    new RowDefinition() {
                                                        Height = GridLength.Star
                                                    }
                                                },
                                                Children =
                                                {
                                                    new StackLayout()
                                                    {
                                                        Orientation = StackOrientation.Horizontal,
                                                        HorizontalOptions = LayoutOptions.End,
                                                        VerticalOptions = LayoutOptions.Center,
                                                        Children =
                                                        {
                                                            new Grid()
                                                            {
                                                                VerticalOptions = LayoutOptions.Center,
                                                                Children =
                                                                {
                                                                    new Label()
                                                                    {
                                                                        // Glyph drawn in the neutral colour beneath
                                                                        // StockChangeGlyphLabel in the same grid cell, so it
                                                                        // shows behind the coloured glyph.
                                                                        Text = "\uF0DC",
                                                                        FontFamily =(OnPlatform<string>) Application.Current.Resources["FontAwesomeProSolid"],
                                                                        FontSize = 13,
                                                                        TextColor = Colors.NetralSortColor_WhiteTheme,
                                                                        HorizontalOptions = LayoutOptions.End,
                                                                        VerticalOptions = LayoutOptions.Center,
                                                                    },
                                                                    StockChangeGlyphLabel
                                                                }
                                                            },
                                                            StockChangePointLabel
                                                        }
                                                    }.Apply(sl => {
                                                        Grid.SetRow(sl, 0);
                                                    }),
                                                    StockChangePercentLabel.Apply(lbl => {
                                                        Grid.SetRow(lbl, 1);
                                                    })
                                                }
                                            },
                                        }
                                    }
                                }
                            }
                        }
                    },
                    new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        Spacing = 20,
                        Children =
                        {
                            new Grid() {
                                // Order-book column: the outer grid's background shows as a
                                // one-unit right edge past the inner grid's margin.
                                WidthRequest = 120,
                                Children = {
                                    new Grid(){
                                        BackgroundColor = Colors.PageTitleBackgroundDialogColor_WhiteTheme,
                                        HorizontalOptions = LayoutOptions.FillAndExpand,
                                        VerticalOptions = LayoutOptions.FillAndExpand,
                                    },
                                    new Grid(){
                                        BackgroundColor = Colors.PageBackgroundDialogColor,
                                        Margin = new Thickness(0, 0, 1, 0),
                                        RowSpacing = 0,
                                        RowDefinitions = {
                                            new RowDefinition(){ Height = 30 },
                                            new RowDefinition(){ Height = 330 }
                                        },
                                        Children =  {
                                            new Grid() {
                                                // Header row over the list with the Price and Vol
                                                // captions, each in one star column.
                                                BackgroundColor = Colors.PageTitleBackgroundDialogColor_WhiteTheme,
                                                ColumnDefinitions = {
                                                    new ColumnDefinition(){ Width = GridLength.Star},
                                                    new ColumnDefinition(){ Width = GridLength.Star},
                                                },
                                                Children = {
                                                    new Label()
                                                    {
                                                        Text="Price",
                                                        TextColor = Colors.PageTextDialogColor,
                                                        FontSize=13,
                                                        FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                        VerticalOptions = LayoutOptions.Center,
                                                        Margin=new Thickness(0,0,0,-2),
                                                        HorizontalOptions =LayoutOptions.Center,
                                                    }.Apply(lbl => {
                                                        Grid.SetColumn(lbl, 0);
                                                    }),
                                                    new Label()
                                                    {
                                                        Text="Vol",
                                                        TextColor = Colors.PageTextDialogColor,
                                                        FontSize=13,
                                                        FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                        VerticalOptions = LayoutOptions.Center,
                                                        Margin=new Thickness(0,0,0,-2),
                                                        HorizontalOptions =LayoutOptions.Center,
                                                    }.Apply(lbl => {
                                                        Grid.SetColumn(lbl, 1);
                                                    })
                                                }
                                            }.Apply(grid => {
                                                Grid.SetRow(grid, 0);
                                            }),
                                            OrderBookListView.Apply(lv => {
                                                Grid.SetRow(lv, 1);

                                                // After a rebuild the list is centred on the tenth
                                                // level again, once any book has arrived.
                                                if (lstOrderBookLevelTwoColumn != null)
                                                    OrderBookListView.ScrollTo(lstOrderBookLevelTwoColumn[9], ScrollToPosition.Center, false);
                                            }),
                                        }
                                    }
                                }
                            },
                            new StackLayout()
                            {
                                WidthRequest = 200,
                                Orientation = StackOrientation.Vertical,
                                Children =
                                {
                                    new Grid()
                                    {
                                        Padding = new Thickness(10),
                                        Children = {
                                            new Label()
                                            {
                                                Text = "Code",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                            },
                                            lblStockCode,
                                        }
                                    },
                                    new Grid()
                                    {
                                        HeightRequest = 20,
                                        Padding = new Thickness(10),
                                        Children = {
                                            new Label()
                                            {
                                                Text="Price",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                            },
                                            lblPrice.Apply(lbl => {
                                                // Refreshed from Price on every rebuild, so the form
                                                // reflects the ladder, entry or limit choice.
                                                lbl.Text = string.Format("{0:N0}", Price);
                                            }),
                                            new Label(){
                                                Text="IDR",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                                Margin=new Thickness(0,0,10,0),
                                                HorizontalTextAlignment =TextAlignment.End,
                                            },
                                            new Label(){
                                                Text="›",
                                                TextColor = Colors.PageTextDialogColor,
                                                HorizontalTextAlignment = TextAlignment.End,
                                            }
                                        }
                                    }.Apply(grid => {
                                        // Tapping the price row opens the price selector. The grey
                                        // background shows only until Content is replaced.
                                        grid.GestureRecognizers.Add(new TapGestureRecognizer(){
                                            Command = new Command(()=>{
                                                grid.BackgroundColor = Color.FromRgb(242,242,242);
                                                Content = GetPriceSelectorView(0);
                                            })
                                        });
                                    }),
                                    new Grid()
                                    {
                                        Padding = new Thickness(10),
                                        Children = {
                                            new Label()
                                            {
                                                Text="Vol",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                            },
                                            lblVolume.Apply(lbl =>{
                                                lbl.Text = string.Format("{0:N0}", Lot.Value);
                                            }),
                                            new Label(){
                                                Text="Lot",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                                Margin=new Thickness(0,0,10,0),
                                                HorizontalTextAlignment =TextAlignment.End,
                                            },
                                            new Label(){
                                                Text="›",
                                                TextColor = Colors.PageTextDialogColor,
                                                HorizontalTextAlignment = TextAlignment.End,
                                            }
                                        }
                                    }.Apply(grid => {
                                        // Buys go straight to the volume editor with limit and
                                        // cash helpers. Sells first ask the portfolio whether this
                                        // stock can be sold.
                                        grid.GestureRecognizers.Add(new TapGestureRecognizer(){
                                            Command = new Command(async ()=>{
                                                grid.BackgroundColor = Color.FromRgb(242,242,242);
                                                if (Action == OrderAction.Buy)
                                                {
                                                    Content = GetVolumeEntryView_Buy(0);
                                                }
                                                else
                                                {
                                                    // If the account holds available lots of this stock,
                                                    // the sell editor with the All Volume button is
                                                    // offered.
                                                    bool isThereStock = false;
                                                    try
                                                    {
                                                        // Uses a 20-second token; response rows are mapped
                                                        // into PortfolioStock so AvailableVolumeLot can be
                                                        // read.
                                                        var response = await Store.AthenaSession.GetState().Client.GetPortfolioAI1Async(Store.AthenaSession.GetState().BrokerAccountId, Store.AthenaSession.GetState().UserId, new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token);
                                                        List<PortfolioStock> list = new List<PortfolioStock>();
                                                        foreach (PortfStock portfStock in response.portfStock)
                                                        {
                                                            list.Add(new PortfolioStock(
                                                                portfStock.id,
                                                                portfStock.stockCode,
                                                                portfStock.lastPrice,
                                                                portfStock.volume,
                                                                portfStock.avg,
                                                                portfStock.availVolume,
                                                                portfStock.gainLoss,
                                                                portfStock.haircutVal
                                                                ));
                                                        }

                                                        // Keeps rows for this stock code with
                                                        // AvailableVolumeLot above 0. For example, rows of 3
                                                        // and 7 available lots give availableLot 10.
                                                        var filteringResult = list?.Where((PortfolioStock s) => (s.StockCode == StockId.Code
                                                            && s.AvailableVolumeLot > 0))?.ToList();
                                                        if (filteringResult
                                                                ?.Count > 0)
                                                        {
                                                            isThereStock = true;
                                                            availableLot = filteringResult.Sum(s => s.AvailableVolumeLot);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    // Any failure or timeout leaves isThereStock false
                                                    // and falls back to the plain editor without a
                                                    // toast.
                                                    if (isThereStock)
                                                    {
                                                        Content = GetVolumeEntryView_Sell(0);
                                                    }
                                                    else
                                                    {
                                                        Content = GetVolumeEntryView(0);
                                                    }
                                                }
                                            })
                                        });
                                    }),
                                    new Grid()
                                    {
                                        HeightRequest = 20,
                                        Padding = new Thickness(10),
                                        Children = {
                                            new Label()
                                            {
                                                Text="Total",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                            },
                                            lblTotal.Apply(lbl =>{
                                                lbl.Text = string.Format("{0:N0}", Price * Lot.Shares.Value);
                                            }),
                                            new Label(){
                                                Text="IDR",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                                Margin=new Thickness(0,0,10,0),
                                                HorizontalTextAlignment =TextAlignment.End,
                                            },
                                            new Label(){
                                                Text="›",
                                                TextColor = Colors.PageTextDialogColor,
                                                HorizontalTextAlignment = TextAlignment.End,
                                            }
                                        }
                                    }.Apply(grid => {
                                        // Same portfolio check as the Vol row. Sells pick between
                                        // the total editor with All Volume and the plain one; buys
                                        // get the All Limit and All Cash helpers.
                                        grid.GestureRecognizers.Add(new TapGestureRecognizer(){
                                            Command = new Command(async ()=>{
                                                grid.BackgroundColor = Color.FromRgb(242,242,242);
                                                if (Action == OrderAction.Buy)
                                                {
                                                    Content = GetTotalEntryView_Buy(0);
                                                }
                                                else
                                                {
                                                    bool isThereStock = false;
                                                    try
                                                    {
                                                        var response = await Store.AthenaSession.GetState().Client.GetPortfolioAI1Async(Store.AthenaSession.GetState().BrokerAccountId, Store.AthenaSession.GetState().UserId, new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token);
                                                        List<PortfolioStock> list = new List<PortfolioStock>();
                                                        foreach (PortfStock portfStock in response.portfStock)
                                                        {
                                                            list.Add(new PortfolioStock(
                                                                portfStock.id,
                                                                portfStock.stockCode,
                                                                portfStock.lastPrice,
                                                                portfStock.volume,
                                                                portfStock.avg,
                                                                portfStock.availVolume,
                                                                portfStock.gainLoss,
                                                                portfStock.haircutVal
                                                                ));
                                                        }

                                                        var filteringResult = list?.Where((PortfolioStock s) => (s.StockCode == StockId.Code
                                                            && s.AvailableVolumeLot > 0))?.ToList();
                                                        if (filteringResult
                                                                ?.Count > 0)
                                                        {
                                                            isThereStock = true;
                                                            availableLot = filteringResult.Sum(s => s.AvailableVolumeLot);
                                                        }
                                                    }
                                                    catch
                                                    {
                                                    }
                                                    if (isThereStock)
                                                    {
                                                        Content = GetTotalEntryView_Sell(0);
                                                    }
                                                    else
                                                    {
                                                        Content = GetTotalEntryView(0);
                                                    }
                                                }
                                            })
                                        });
                                    }),
                                    new Grid()
                                    {
                                        Padding = new Thickness(10),
                                        Children = {
                                            new Label()
                                            {
                                                // Board toggles: RG in the first column and TN in
                                                // the second, coloured by setLblMarket.
                                                Text="Board",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                            },
                                            new Grid()
                                            {
                                                HorizontalOptions = LayoutOptions.End,
                                                ColumnSpacing = 6,
                                                ColumnDefinitions =
                                                {
                                                    new ColumnDefinition {},
                                                    new ColumnDefinition {},
                                                },
                                                Children =
                                                {
                                                    lblRG.Apply(label => {
                                                        Grid.SetColumn(label, 0);
                                                    }),
                                                    lblTN.Apply(label => {
                                                        Grid.SetColumn(label, 1);
                                                    })
                                                }
                                            }
                                        }
                                    },
                                    new Grid()
                                    {
                                        Padding = new Thickness(10),
                                        Children = {
                                            new Label()
                                            {
                                                // Expiry toggles: Day in the first column and
                                                // Session in the second.
                                                Text="Expiry",
                                                FontSize = 13,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                            },
                                            new Grid()
                                            {
                                                HorizontalOptions = LayoutOptions.End,
                                                ColumnSpacing = 6,
                                                ColumnDefinitions =
                                                {
                                                    new ColumnDefinition {},
                                                    new ColumnDefinition {},
                                                },
                                                Children =
                                                {
                                                    lblDay.Apply(label => {
                                                        Grid.SetColumn(label, 0);
                                                    }),
                                                    lblSession.Apply(label => {
                                                        Grid.SetColumn(label, 1);
                                                    })
                                                }
                                            }
                                        }
                                    },
                                    new Grid()
                                    {
                                        RowDefinitions = {
                                            new RowDefinition(){ Height = new GridLength(1, GridUnitType.Star) },
                                            new RowDefinition(){ Height = new GridLength(1, GridUnitType.Auto) }
                                        },
                                        Padding = new Thickness(10, 0, 10, 0),
                                        RowSpacing = 0,
                                        Children = {
                                            new Label() {
                                                // Notes caption above the stock's special-notation
                                                // text.
                                                Text="Notes:",
                                                FontSize = 12,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                            }.Apply(label =>{
                                                Grid.SetRow(label, 0);
                                            }),
                                            new Label() {
                                                Text="-",
                                                FontSize = 12,
                                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                                TextColor = Colors.PageTextDialogColor,
                                                VerticalTextAlignment =TextAlignment.Center,
                                                HorizontalTextAlignment = TextAlignment.Start,
                                                LineBreakMode=LineBreakMode.WordWrap
                                            }.Apply(async (label)=>{
                                                Grid.SetRow(label, 1);

                                                // The note is read once, when the form is built; it
                                                // shows "-" when the stock is not in the store.
                                                if (Store.StockById.GetState().TryGetValue(StockId,out Stock firstStock))
                                                    label.Text = firstStock.SpecialNotation1LongNoNewLine;
                                                else
                                                    label.Text = "-";
                                            }),
                                        }
                                    }
                                }
                            }
                        }
                    },
                    new Grid(){
                        Padding = new Thickness(10, 10, 10, 10),
                        ColumnDefinitions ={
                            new ColumnDefinition(),
                            new ColumnDefinition()
                        },
                        Children = {
                            new Button()
                            {
                                // Closes the ticket without sending anything.
                                Text = "Cancel",
                                FontSize = 13,
                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                TextColor = Color.Black,
                                BackgroundColor = Colors.ButtonBackgroundOnWhiteColor,
                                Command = new Command(async ()=>{
                                    // Pops only when some popup is on the stack.
                                    if(PopupNavigation.Instance.PopupStack != null && PopupNavigation.Instance.PopupStack.Count > 0){
                                        await PopupNavigation.Instance.PopAsync();
                                    }
                                })
                            }.Apply(button =>{
                                Grid.SetColumn(button, 0);
                            }),
                            new Button()
                            {
                                Text = "CONFIRM",
                                FontSize = 13,
                                FontFamily =(OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                BackgroundColor = GetTitleBackgroundColor(),
                                Command = new Command(async ()=>{
                                    // CheckOrderValid sets hasOrdered even when it refuses the
                                    // order, which stops later quotes from changing Price.
                                    if(CheckOrderValid()) {
                                        // The extra confirmation step appears only when the
                                        // setting is exactly "1"; any other value sends the order
                                        // straight away.
                                        if (POST.Stores.AppSettings.ShowAddedConfirmationDialog == "1")
                                        {
                                            Content = GetFormConfirmationView(0);
                                        }
                                        else {
                                            await OnConfirmOrderAsync();
                                        }
                                    }
                                })
                            }.Apply(button =>{
                                Grid.SetColumn(button, 1);
                            }),
                        }
                    }
                }

            };
        }

        /// <summary>
        /// Result card after a successful send, showing the code, price, volume, total, the status
        /// text, and the chosen board and expiry read from the current fields.
        /// </summary>
        View GetFormResultView(double translationX, string status)
        {
            var code = new Label
            {
                Text = StockId.Code,
                FontSize = 13,
                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                TextColor = PageTextDialogColor,
                HorizontalTextAlignment = TextAlignment.End,
                Margin = new Thickness(
                    0, 0,
                    10, 0
                )
            };

            // The code label takes the stock's decoration only when the stock is in the store.
            if (Store.StockById.GetState().TryGetValue(StockId, out var stock))
            {
                code.TextDecorations = stock.TextDecoration;
            }

            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 300,
                BackgroundColor = PageBackgroundDialogColor,
                TranslationX = translationX,
                Children = {
                    new StackLayout
                    {
                       // Title bar reads the action word above "Order Status".
                       Padding = new Thickness(10),
                        BackgroundColor = GetTitleBackgroundColor(),
                        Children = {
                            new Label {
                                Text = GetTitle(),
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                FontSize = 15,
                                TextColor = Color.White
                            },
                            new Label {
                                Text = "Order Status",
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                FontSize = 15,
                                TextColor = Color.White
                            }
                        }
                    },
                    new Grid {
                        Padding = new Thickness (
                            10
                            , 10
                        ),
                        Children = {
                            new Label {
                                Text= "Code",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                TextColor = PageTextDialogColor
                            },
                            code
                        }
                    },
                    new Grid {
                        Padding = new Thickness (
                            10
                            , 10
                        ),
                        Children = {
                            new Label {
                                Text= "Price",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                TextColor = PageTextDialogColor
                            },
                            new Label{
                                Text= $"{Price:N0}",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                TextColor = PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End,
                                Margin = new Thickness (
                                    0, 0
                                    , 50, 0
                                )
                            },
                            new Label{
                                Text= "IDR",
                                TextColor = PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End,
                                Margin = new Thickness (
                                    0, 0
                                    , 10, 0
                                )
                            }
                        }
                    },
                    new Grid
                    {
                        Padding = new Thickness(
                            10
                            , 10
                        ),
                        Children = {
                            new Label{
                                Text= "Vol",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                TextColor = PageTextDialogColor
                            },
                            new Label{
                                Text= $"{Lot.Value:N0}",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                TextColor = PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End,
                                Margin = new Thickness (
                                    0, 0,
                                    50, 0
                                )
                            },
                            new Label{
                                Text= "Lot",
                                TextColor = PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End,
                                Margin = new Thickness(
                                    0, 0
                                    , 10, 0
                                )
                            }
                        }
                    } ,
                    new Grid {
                        Padding = new Thickness (
                            10
                            , 10
                        ),
                        Children = {
                            new Label {
                                Text = "Total",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                TextColor = PageTextDialogColor
                            },
                            new Label {
                                Text= $"{Price * Lot.Shares.Value:N0}",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                TextColor = PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End,
                                Margin = new Thickness (
                                    0,
                                    0,
                                    50,
                                    0
                                )
                            },
                            new Label{
                                Text= "IDR",
                                TextColor = PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End,
                                Margin = new Thickness (
                                    0, 0,
                                    10, 0
                                )
                            }
                        }
                    },
                    new Grid {
                        Padding = new Thickness (
                            10, 10
                        ),
                        Children = {
                            new Label{
                                // Status row shows the text passed in, such as "ORDER SENT" from
                                // DisplayResponseMessage.
                                Text= "Status",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                TextColor = PageTextDialogColor
                            },
                            new Label{
                                Text = status,
                                FontSize = 13,
                                TextColor = PageTextDialogColor,
                                HorizontalTextAlignment = TextAlignment.End,
                                Margin = new Thickness (
                                    0, 0,
                                    10, 0
                                ),
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProBold"]
                            }
                        }
                    },
                    new Grid {
                        IsEnabled = false,
                        Padding = new Thickness (
                            10, 10
                        ),
                        Children = {
                            new Label {
                                Text = "Board",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                TextColor = PageTextDialogColor
                            },
                            new Grid {
                                HorizontalOptions = LayoutOptions.End
                            }.Apply(
                                    grid => {
                                        // Only the chosen board label is shown, inside a disabled
                                        // grid so tapping it does nothing here.
                                        if (marketType == MarketType.RG) grid.Children.Add(lblRG);
                                        else grid.Children.Add(lblTN);
                                    }
                            )
                        }
                    },
                    new Grid {
                        IsEnabled = false,
                        Padding = new Thickness (
                            10, 10
                        ),
                        Children = {
                            new Label {
                                Text = "Expiry",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                TextColor = PageTextDialogColor
                            },
                            new Grid {
                                HorizontalOptions = LayoutOptions.End
                            }.Apply(
                                    grid => {
                                        // The same applies to expiry: only the chosen label is
                                        // shown, and it cannot be tapped.
                                        if (orderExpiry == OrderExpiry.DAY) grid.Children.Add(lblDay);
                                        else grid.Children.Add(lblSession);
                                    }
                            )
                        }
                    },
                    new Grid {
                        Padding = new Thickness (
                            10, 20, 10
                            , 10
                        ),
                        ColumnDefinitions = {
                            new ColumnDefinition(),
                            new ColumnDefinition()
                        },
                        Children = {
                            new Button {
                                Text = "Close",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                TextColor = Color.Black,
                                BackgroundColor = Color.FromRgb( 242, 242, 242 ),
                                Command = new Command( async () => {
                                    // Close only pops when some popup is on the stack.
                                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack != null && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                                    {
                                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                    }
                                })
                            }.Apply(
                                button => {
                                    Grid.SetColumn(button, 1) ;
                                }
                            ),
                            new Button {
                                Text = "See Order List",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                BackgroundColor = GetTitleBackgroundColor(),
                                Command = new Command(async () => {
                                    // The popup is closed before the orders page is pushed onto
                                    // the main navigation stack.
                                    OrdersPage page = new OrdersPage { Title = "Orders" };
                                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack != null && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                                    {
                                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                    }
                                    await MainPage.NavigationPage.PushAsync(page);
                                })
                            }.Apply(
                                button => Grid.SetColumn(button, 0)
                            )
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Shown when the order is refused with a known reason. OK returns to the main form with
        /// Price, Lot, board and expiry unchanged, so the order can be adjusted and sent again.
        /// </summary>
        View GetErrorView(string errorMessage, double translationX)
        {
            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 250,
                BackgroundColor = PageBackgroundDialogColor,
                TranslationX = translationX,
                Children = {
                    new StackLayout
                    {
                       // Title bar in the action's colour with the word "Error" under the heading.
                       Padding = new Thickness(10),
                        BackgroundColor = GetTitleBackgroundColor(),
                        Children = {
                            new Label {
                                Text = GetTitle(),
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                FontSize = 15,
                                TextColor = Color.White
                            },
                            new Label {
                                Text = "Error",
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                FontSize = 15,
                                TextColor = Color.White
                            }
                        }
                    },
                    new Label{
                        Margin = new Thickness(
                            20,
                            10,
                            20,
                            20
                        ),
                        Text = errorMessage,
                        TextColor = PageTextDialogColor,
                        FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                        FontSize = 13
                    } ,
                    new Grid {
                        Padding = new Thickness (
                            10, 20, 10
                            , 10
                        ),
                        ColumnDefinitions = {
                            new ColumnDefinition(),
                            new ColumnDefinition()
                        },
                        Children = {
                            new Button {
                                Text = "OK",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                TextColor = Color.Black,
                                BackgroundColor = Color.FromRgb( 242, 242, 242 ),
                                Command = new Command(() => {
                                    // Rebuilds the main form from the current fields.
                                    Content = GetFormView(0);
                                })
                            }.Apply(
                                button => {
                                    Grid.SetColumn(button, 1) ;
                                }
                            )
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Shown when the send threw or timed out, so whether the order went through is not known.
        /// OK closes the popup instead of returning to the form.
        /// </summary>
        View GetExceptionalErrorView(string errorMessage, double translationX = 0)
        {
            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 250,
                BackgroundColor = PageBackgroundDialogColor,
                TranslationX = translationX,
                Children = {
                    new StackLayout
                    {
                       Padding = new Thickness(10),
                        BackgroundColor = GetTitleBackgroundColor(),
                        Children = {
                            new Label {
                                Text = GetTitle(),
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                FontSize = 15,
                                TextColor = Color.White
                            },
                            new Label {
                                Text = "Order Status Unknown",
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProRegular"],
                                FontSize = 15,
                                TextColor = Color.White
                            }
                        }
                    },
                    new Label{
                        Margin = new Thickness(
                            20,
                            10,
                            20,
                            20
                        ),
                        Text = errorMessage,
                        TextColor = PageTextDialogColor,
                        FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                        FontSize = 13
                    } ,
                    new Grid {
                        Padding = new Thickness (
                            10, 20, 10
                            , 10
                        ),
                        ColumnDefinitions = {
                            new ColumnDefinition(),
                            new ColumnDefinition()
                        },
                        Children = {
                            new Button {
                                Text = "OK",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>) Application.Current.Resources["DINProMedium"],
                                TextColor = Color.Black,
                                BackgroundColor = Color.FromRgb( 242, 242, 242 ),
                                Command = new Command( async () => {
                                    // Closes the whole ticket, leaving the order list as the place
                                    // to check the outcome.
                                    if (Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack != null && Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.Count > 0)
                                    {
                                        await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopAsync(true);
                                    }
                                })
                            }.Apply(
                                button => {
                                    Grid.SetColumn(button, 1) ;
                                }
                            )
                        }
                    }
                }
            };
        }

        /// <summary>
        /// Maps the response message to a view: "8", "9" and "10" become error views with their
        /// reasons. Any other text, including null, is treated as sent and shows the result card.
        /// </summary>
        void DisplayResponseMessage(string errorMessage) {
            if (errorMessage == "8") {
                Content = GetErrorView("Not enough volume.", 0);
            }
            else if (errorMessage == "9") {
                Content = GetErrorView("Not enough trading limit.", 0);
            }
            else if (errorMessage == "10") {
                Content = GetErrorView("No share.", 0);
            }
            else
            {
                // The status text passed here is shown in the result card's Status row.
                Content = GetFormResultView(0, "ORDER SENT");
            }
        }

        /// <summary>
        /// Called before the confirmation view or the send. It refuses a zero or negative volume,
        /// such as the 0 lots that All Limit or All Cash give when cash is below 1.
        /// </summary>
        bool CheckOrderValid() {
            // Set before validation, so even a refused attempt ends the first-quote price fill.
            hasOrdered = true;

            // A Lot of 0, such as the constructor default when volNet is omitted, is refused with
            // a toast.
            if (Lot.Value <= 0) {
                DependencyService.Get<IToastMessage>().Show("Volume can not null.");
                return false;
            }

            return true;
        }

        #region State

        /// <summary>
        /// Per-client state handed to DataFeedClientStateManager; it holds the dispatcher the
        /// DataReceived handler feeds.
        /// </summary>
        private class ClientState
        {
            /// <summary>
            /// Set once when the state is created in the constructor, and read by every order-book
            /// message.
            /// </summary>
            public ThrottledDispatcher<OrderBook, OrderBookMessage> ThrottledDispatcher { get; set; }
        }

        #endregion

        #region Constants

        private static readonly decimal MAX_ORDER_VOLUME = 50000;

        #endregion

        /// <summary>
        /// Sends the order for the current Action, Price, Lot, board and expiry. The page is
        /// disabled while the request runs, with a 20-second timeout. The outcome becomes a result
        /// or error view; a timeout or any other exception becomes the unknown-status view.
        /// </summary>
        private async Task OnConfirmOrderAsync()
        {
            switch (Action)
            {
                case OrderAction.Buy:
                    try
                    {
                        // Disabling the page blocks a second CONFIRM while the request is in
                        // flight.
                        IsEnabled = false;

                        // Sends the code, the board as text, Price, Lot.Value and the expiry as
                        // int.
                        var result =
                            await AthenaClient.Current.PlaceBuyOrderAsync(
                                Store.AthenaSession.GetState().BrokerAccountId,
                                StockId.Code,
                                marketType.ToString(),
                                Price, Lot.Value, (int)orderExpiry,
                                new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token
                            );

                        // A null result changes nothing on screen; the form stays, re-enabled by
                        // the finally block.
                        if (result != null) DisplayResponseMessage(result.Message);
                        break;
                    }
                    catch (OperationCanceledException)
                    {
                        // A timeout from the 20-second token lands here, because the order may
                        // already be placed.
                        Content = GetExceptionalErrorView("Please Refresh and Check your Order List.");
                        break;
                    }
                    catch
                    {
                        Content = GetExceptionalErrorView("Please Refresh and Check your Order List.");
                        break;
                    }
                    finally
                    {
                        // Runs after every path, including the break statements, so the page is
                        // never left disabled.
                        IsEnabled = true;
                    }

                // Same flow as Buy, but through PlaceSellOrderAsync.
                case OrderAction.Sell:
                    try
                    {
                        IsEnabled = false;

                        var result =
                            await AthenaClient.Current.PlaceSellOrderAsync(
                                Store.AthenaSession.GetState().BrokerAccountId,
                                StockId.Code,
                                marketType.ToString(),
                                Price, Lot.Value, (int)orderExpiry,
                                new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token
                            );

                        if (result != null) DisplayResponseMessage(result.Message);
                        break;
                    }
                    catch (OperationCanceledException)
                    {
                        Content = GetExceptionalErrorView("Please Refresh and Check your Order List.");
                        break;
                    }
                    catch
                    {
                        Content = GetExceptionalErrorView("Please Refresh and Check your Order List.");
                        break;
                    }
                    finally
                    {
                        // Re-enables the page whatever the sell path's outcome.
                        IsEnabled = true;
                    }
            }
        }

        #region UI State Event Handlers

        /// <summary>
        /// Return command of the price entry. A typed value that parses and passes IsValidPrice
        /// becomes Price and the form is rebuilt; otherwise a toast shows and the selector stays
        /// open.
        /// </summary>
        private void btnDonePriceChanger_Clicked()
        {
            if (decimal.TryParse(entryPrice.Text, out var price))
            {
                // Checks the minimum of 1, the tick multiple and, when known, the day's band built
                // in GetPriceSelectorView.
                if (!IsValidPrice(price))
                {
                    DependencyService.Get<IToastMessage>().Show("Please enter a valid price.");
                    return;
                }

                Price = price;
                Content = GetFormView();
            }
            else
            {
                DependencyService.Get<IToastMessage>().Show("Please enter a valid price.");
            }
        }

        /// <summary>
        /// Makes the lower-limit row select LLow. The tap does nothing while LLow is 0, which is
        /// also when the row is hidden.
        /// </summary>
        private void SelectLowerLimitOnTap(Xamarin.Forms.Grid grid)
        {
            grid.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // LLow is 0 only when the previous close was unknown.
                    if (priceRange.LLow != 0)
                    {
                        Price = priceRange.LLow;
                        grid.BackgroundColor = Color.FromRgb(242, 242, 242);
                        Content = GetFormView();
                    }
                })
            });
        }

        /// <summary>
        /// Makes the upper-limit row select LHigh, with the same zero rule as the lower row.
        /// </summary>
        private void SelectUpperLimitOnTap(Xamarin.Forms.Grid grid)
        {
            grid.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    if (priceRange.LHigh != 0)
                    {
                        Price = priceRange.LHigh;
                        grid.BackgroundColor = Color.FromRgb(242, 242, 242);
                        Content = GetFormView();
                    }
                })
            });
        }

        #endregion

        #region Price Changer

        /// <summary>
        /// Adds one tappable row per price from priceRange.Spread. The row matching the current
        /// Price is marked with a check, and tapping a row makes its price the order price and
        /// returns to the form.
        /// </summary>
        private void AddPriceLadderRows(StackLayout stackLayout)
        {
            priceRange.Spread(PRICE_SPREAD_STEPS)
                .Select(price =>
                {
                    var grid = new Grid
                    {
                        Padding = new Thickness(10),
                        HeightRequest = 30
                    };

                    // Check mark only on the row equal to the current Price; other rows leave this
                    // label empty.
                    grid.Children.Add(new Label
                    {
                        Text = price.Value == Price ? "✓" : "",
                        TextColor = Colors.PageTextDialogColor
                    });
                    grid.Children.Add(new Label
                    {
                        Text = $"{price.Value:N0}",
                        FontSize = 13,
                        FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                        TextColor = Colors.PageTextDialogColor,
                        HorizontalTextAlignment = TextAlignment.End,
                        Margin = new Thickness(0, 0, 40, 0)
                    });
                    grid.Children.Add(new Label
                    {
                        Text = "IDR",
                        FontSize = 13,
                        FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                        TextColor = Colors.PageTextDialogColor,
                        HorizontalTextAlignment = TextAlignment.End
                    });

                    // Each row's command captures its own price, so the tap sets exactly that
                    // value.
                    return grid.Apply(it =>
                    {
                        it.GestureRecognizers.Add(new TapGestureRecognizer()
                        {
                            Command = new Command(() =>
                            {
                                Price = price.Value;
                                it.BackgroundColor = Color.FromRgb(242, 242, 242);
                                Content = GetFormView();
                            })
                        });
                    });
                })
                .ToList().ForEach(grid => stackLayout.Children.Add(grid));
        }

        /// <summary>
        /// Scrolls the ladder so the current price sits near the top: it counts ladder prices below
        /// Price and scrolls 50 units per row, less 115.
        /// </summary>
        private void UpdateStackScrollPosition(ScrollView scrollView)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                var spread = priceRange.Spread(PRICE_SPREAD_STEPS).ToList();
                var less = spread.Count(p => p.Value < Price);

                // For example, 5 lower prices give 5 × 50 − 115 = 135, and 2 give −15, which Max
                // clamps to 0.
                var y = Max(less * 50 - 115, 0);

                await scrollView.ScrollToAsync(0, y, false);
            });
        }

        #endregion

        /// <summary>
        /// Buy volume editor: the entry with OK, All Limit and All Cash buttons that size the order
        /// from the trading limit, and the six quick-add buttons in two rows of three.
        /// </summary>
        View GetVolumeEntryView_Buy(double translationX = 0) { return new StackLayout
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            WidthRequest = 250,
            BackgroundColor = Colors.PageBackgroundDialogColor,
            TranslationX = translationX,                    
            Children =
            {
                new StackLayout
                {
                    Padding = 10,
                    BackgroundColor = GetTitleBackgroundColor(),
                    Children =
                    {
                        new Label
                        {
                            Text = GetTitle(),
                            FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                            FontSize = 15,
                            TextColor = Color.White
                        },
                        new Label
                        {
                            Text = "Set Volume (Lot)",
                            FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                            FontSize = 15,
                            TextColor = Color.White
                        }
                    }
                },
                new Grid
                {
                    Padding = 10,
                    Margin = 0,
                    ColumnSpacing = 5,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star }.Apply(gridColumn =>
                        {
                            gridColumn.Width = GridLength.Star;
                        }),
                        new ColumnDefinition { Width = 60 },
                    },
                    Children =
                    {
                        entryVolume.Apply(entryVolume =>
                        {
                            // Clears the entry, places it in the first column, and focuses it
                            // after this layout pass.
                            entryVolume.Text = "";
                            Grid.SetColumn(entryVolume, 0);
                            // Focus is queued on the main thread so it runs once the entry is in
                            // the new tree.
                            Device.BeginInvokeOnMainThread(() => entryVolume.Focus());
                        }),
                        new Button
                        {
                            Text = "OK",
                            FontSize = 13,
                            FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                            Margin = 0,
                            Padding = 0,
                            TextColor = Color.Black,
                            VerticalOptions = LayoutOptions.Center,
                            BackgroundColor = Colors.ButtonBackgroundOnWhiteColor,
                            Command = entryVolume.ReturnCommand,
                            CommandParameter = entryVolume
                        }.Apply(button =>
                            {
                                Grid.SetColumn(button, 1);
                            })
                    }
                },
                new Grid
                {
                    Padding = 10,
                    Margin = 0,
                    ColumnSpacing = 5,
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star }.Apply(gridColumn =>
                        {
                            gridColumn.Width = GridLength.Star;
                        }),
                        new ColumnDefinition { Width = GridLength.Star }.Apply(gridColumn =>
                        {
                            gridColumn.Width = GridLength.Star;
                        }),
                    },
                    Children =
                    {
                        new Button
                        {
                            Text = "All Limit",
                            FontSize = 13,
                            FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                            Margin = 0,
                            Padding = 0,
                            TextColor = Color.Black,
                            VerticalOptions = LayoutOptions.Center,
                            BackgroundColor = Colors.AllLimitButtonBackgroundColor,
                            Command = new Command(async () => 
                            {
                                try
                                {
                                    // All Limit asks for the trading limit with this stock's code
                                    // and a 20-second token, then uses CashT1.
                                    var tradingLimit = await AthenaClient.Current.GetTradingLimitAsync
                                    (
                                        accountID: Store.AthenaSession.GetState().BrokerAccountId,
                                        cancellationToken: new CancellationTokenSource(TimeSpan.FromSeconds(20f)).Token,
                                        stockCode: StockId.Code
                                    );

                                    if (tradingLimit != null)
                                    {
                                        // The lot formula runs only when CashT1 is at least 1. A
                                        // below-one balance falls to the zero-lot branch instead
                                        // of an error, so the form still opens.
                                        if (tradingLimit.CashT1 >= 1)
                                        {
                                            // For example, CashT1 10,000,000 at Price 1,000, 100
                                            // shares per lot and FeeBuy 0.0015 gives 10,000,000 /
                                            // 100,150 = 99.85, floored to 99 lots.
                                            Lot = new Models.Primitives.Lot(Math.Floor(tradingLimit.CashT1 / (Price * SharesPerLot * (1 + tradingLimit.FeeBuy))), SharesPerLot);
                                            Content = GetFormView();
                                        }
                                        else
                                        {
                                            Lot = new Models.Primitives.Lot(0, SharesPerLot);
                                            Content = GetFormView();
                                        }
                                    }
                                    else
                                    {
                                        DependencyService.Get<IToastMessage>().Show("Failed to Retreive Account Details.");
                                    }
                                }
                                catch
                                {
                                    DependencyService.Get<IToastMessage>().Show("Failed to Retreive Account Details.");
                                }
                            })
                        }.Apply(button =>
                        {
                            Grid.SetColumn(button, 0);
                        }),
                        new Button
                        {
                            Text = "All Cash",
                            FontSize = 13,
                            FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                            Margin = 0,
                            Padding = 0,
                            TextColor = Color.Black,
                            VerticalOptions = LayoutOptions.Center,
                            BackgroundColor = Colors.AllCashButtonBackgroundColor,
                            Command = new Command(async () =>
                            {
                                try
                                {
                                    // All Cash asks without a stock code (default) and uses
                                    // CashT3.
                                    var tradingLimit = await AthenaClient.Current.GetTradingLimitAsync
                                    (
                                        accountID: Store.AthenaSession.GetState().BrokerAccountId,
                                        cancellationToken: new CancellationTokenSource(TimeSpan.FromSeconds(20f)).Token,
                                        stockCode: default
                                    );

                                    if (tradingLimit != null)
                                    {
                                        // Same gate for CashT3: anything below 1 yields zero lots
                                        // rather than a toast.
                                        if (tradingLimit.CashT3 >= 1)
                                        {
                                            // Same formula with CashT3. For example, 5,000,000 at
                                            // Price 500, 100 shares per lot and FeeBuy 0.0015
                                            // gives 5,000,000 / 50,075 = 99.85, floored to 99
                                            // lots.
                                            Lot = new Models.Primitives.Lot(Math.Floor(tradingLimit.CashT3 / (Price * SharesPerLot * (1 + tradingLimit.FeeBuy))), SharesPerLot);
                                            Content = GetFormView();
                                        }
                                        else
                                        {
                                            // Same zero-lot fallback as All Limit when T+3 cash is
                                            // below 1.
                                            Lot = new Models.Primitives.Lot(0, SharesPerLot);
                                            Content = GetFormView();
                                        }
                                    }
                                    else
                                    {
                                        DependencyService.Get<IToastMessage>().Show("Failed to Retreive Account Details.");
                                    }
                                }
                                catch
                                {
                                    DependencyService.Get<IToastMessage>().Show("Failed to Retreive Account Details.");
                                }
                            })
                        }.Apply(button =>
                        {
                            Grid.SetColumn(button, 1);
                        })
                    }
                },
                new Grid
                {
                    Padding = 10,
                    Margin = 0,
                    ColumnSpacing = 5,
                    RowDefinitions =
                    {
                        new RowDefinition{ Height = GridLength.Auto }.Apply(gridRow =>
                        {
                            gridRow.Height = GridLength.Auto;
                        }),
                        new RowDefinition{ Height = GridLength.Auto }.Apply(gridRow =>
                        {
                            gridRow.Height = GridLength.Auto;
                        })
                    },
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Star }.Apply(gridColumn =>
                        {
                            gridColumn.Width = GridLength.Star;
                        }),
                        new ColumnDefinition { Width = GridLength.Star }.Apply(gridColumn =>
                        {
                            gridColumn.Width = GridLength.Star;
                        }),
                        new ColumnDefinition { Width = GridLength.Star }.Apply(gridColumn =>
                        {
                            gridColumn.Width = GridLength.Star;
                        }),
                    },
                    Children =
                    {
                        BtnPlus5Vol.Apply(button =>
                        {
                            // Row 0 holds +5, +10 and +25 and row 1 holds +50, +100 and +500,
                            // matching GetAddVolumeView's layout.
                            Grid.SetColumn(button, 0);
                            Grid.SetRow(button, 0);
                        }),
                        BtnPlus10Vol.Apply(button =>
                        {
                            Grid.SetColumn(button, 1);
                            Grid.SetRow(button, 0);
                        }),
                        BtnPlus25Vol.Apply(button =>
                        {
                            Grid.SetColumn(button, 2);
                            Grid.SetRow(button, 0);
                        }),
                        BtnPlus50Vol.Apply(button =>
                        {
                            Grid.SetColumn(button, 0);
                            Grid.SetRow(button, 1);
                        }),
                        BtnPlus100Vol.Apply(button =>
                        {
                            Grid.SetColumn(button, 1);
                            Grid.SetRow(button, 1);
                        }),
                        BtnPlus500Vol.Apply(button =>
                        {
                            Grid.SetColumn(button, 2);
                            Grid.SetRow(button, 1);
                        }),
                    }
                }
            }
        }; }

        /// <summary>
        /// Built anew each time the price selector opens. IsValidPrice, the limit taps and the
        /// ladder all read it, so it stays null until the selector is first shown.
        /// </summary>
        private PriceRange priceRange;

        /// <summary>
        /// The price selector's ladder: valid prices around Centre, kept within the day's auto-rejection
        /// limits around the previous close (LLow and LHigh are 0 when it is unknown).
        /// </summary>
        private class PriceRange
        {
            /// <summary>
            /// The price the ladder spreads around: the order price when the selector was opened.
            /// </summary>
            public Price Centre { get; }
            /// <summary>
            /// Lower and upper bounds of the band rounded onto ticks. Both stay 0 when the previous
            /// close is 0 or less.
            /// </summary>
            public decimal LLow { get; }
            public decimal LHigh { get; }

            /// <summary>
            /// Band width depends on the previous close: 35% up to 200, 25% up to 5,000, and 20%
            /// above.
            /// </summary>
            public PriceRange(decimal centre, decimal previous)
            {
                Centre = new Price(centre);
                // Without a previous close there is no band, and Spread and IsValidPrice skip the
                // range check.
                if (previous <= 0) return;
                // For example, previous 100 gives limit 35, so the band is 65–135 before tick
                // rounding; 200 gives 70; 201 gives 50.25; 6,000 gives 1,200, for 4,800–7,200.
                var limit = previous * (previous <= 200 ? 0.35m : previous <= 5000 ? 0.25m : 0.20m);
                // Rounding up keeps the lower bound inside the band, and Max stops it from falling
                // below 1.
                LLow = Max(OnTick(previous - limit, Ceiling), 1);
                // Rounding down keeps the upper bound inside the band.
                LHigh = OnTick(previous + limit, Floor);
            }

            /// <summary>
            /// Snaps a price onto the tick size Price.TickSize gives for that price, using the
            /// rounding passed in: Ceiling for the lower bound, Floor for the upper.
            /// </summary>
            static decimal OnTick(decimal price, Func<decimal, decimal> round) =>
                round(price / Models.Primitives.Price.TickSize(price)) * Models.Primitives.Price.TickSize(price);

            /// <summary>
            /// Keeps the spread prices inside the band when one is known. Because LLow is at least
            /// 1 whenever a band exists, LLow of 0 means no band.
            /// </summary>
            public IEnumerable<Price> Spread(int steps) =>
                Centre.Spread(steps).Where(price => LLow == 0 || price.Value >= LLow && price.Value <= LHigh);
        }

        /// <summary>
        /// A price passes when it is at least 1, is a whole multiple of its tick size and, if a
        /// band exists, lies between LLow and LHigh inclusive. priceRange must already be built.
        /// </summary>
        private bool IsValidPrice(decimal price) =>
            price >= 1 && price % Models.Primitives.Price.TickSize(price) == 0
            && (priceRange.LLow == 0 || price >= priceRange.LLow && price <= priceRange.LHigh);

        /// <summary>
        /// Typed price, volume or total in red while its OK would refuse it.
        /// </summary>
        private void Entry_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The same handler serves all three editors; the sender tells them apart.
            var entry = (Entry)sender;
            // Empty text counts as valid. The price entry uses IsValidPrice, while volume and
            // total need a whole number of at least 1, so "0", "1.5" or "abc" turn red.
            var valid = string.IsNullOrWhiteSpace(e.NewTextValue) || decimal.TryParse(e.NewTextValue, out var value)
                && (entry == entryPrice ? IsValidPrice(value) : value >= 1 && value % 1 == 0);
            // Only the colour changes; the value is checked again when OK or Go is pressed.
            entry.TextColor = valid ? PageTextDialogColor : LoseForeground_WhiteTheme;
        }

        /// <summary>
        /// Gives the chosen board label and the chosen expiry label the action's colour with white
        /// text, and the other two the plain button colours.
        /// </summary>
        private void setLblMarket()
        {
            // Each tuple pairs a label with whether its value is the current choice.
            foreach (var (label, chosen) in new[] { (lblRG, marketType == MarketType.RG), (lblTN, marketType == MarketType.TN),
                (lblDay, orderExpiry == OrderExpiry.DAY), (lblSession, orderExpiry == OrderExpiry.SESSION) })
            {
                label.BackgroundColor = chosen ? GetTitleBackgroundColor() : ButtonBackgroundOnWhiteColor;
                label.TextColor = chosen ? Color.White : PageTextDialogColor;
            }
        }

        /// <summary>
        /// Ignores empty levels whose Price is null.
        /// </summary>
        private void OrderBookListView_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            if (e.Item is OrderBookLevelTwoColumn level && level.Price != null)
            {
                // Updates the labels in place instead of rebuilding the form, so the list keeps
                // its scroll position.
                Price = level.Price.Value;
                lblPrice.Text = $"{Price:N0}";
                lblTotal.Text = $"{Price * Lot.Shares.Value:N0}";
            }
        }

        /// <summary>
        /// Writes the last-or-previous price, change glyph, points and percent into the title bar,
        /// all in the stock's change colour.
        /// </summary>
        private void UpdateTitleView(Stock stock)
        {
            StockPriceLabel.Text = $"{stock.LastOrPrevious:N0}";
            StockChangeGlyphLabel.Text = stock.ChangeGlyph;
            // The format's negative section has no minus sign, so a change of −25 shows as "25". A
            // null change shows empty.
            StockChangePointLabel.Text = stock.Change?.ToString("#,##0;#,##0") ?? "";
            // For example, 1.5 shows as "1.50%"; no value shows empty.
            StockChangePercentLabel.Text = stock.ChangePercent.HasValue ? $"{stock.ChangePercent:N2}%" : "";
            foreach (var label in new[] { StockPriceLabel, StockChangeGlyphLabel, StockChangePointLabel, StockChangePercentLabel })
                label.TextColor = stock.ChangeForeground_WhiteTheme;
        }

        /// <summary>
        /// Stops the feed client, then disposes both Store subscriptions and empties the list, so
        /// no callback touches this page after it closes.
        /// </summary>
        protected override void OnDisappearing()
        {
            _clientStateManager.StopClient();
            foreach (var observer in _observers) observer.Dispose();
            _observers.Clear();
            // Calls the base implementation after this page's own teardown.
            base.OnDisappearing();
        }

        /// <summary>
        /// An editor card like GetVolumeEntryView_Buy: the title bar, the cleared entry with OK (the entry's
        /// Return command), then rows.
        /// </summary>
        View GetEntryView(string title, Entry entry, double translationX, params View[] rows) => new StackLayout
        {
            HorizontalOptions = LayoutOptions.CenterAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            WidthRequest = 250,
            BackgroundColor = PageBackgroundDialogColor,
            TranslationX = translationX,
            Children =
            {
                new StackLayout
                {
                    Padding = 10,
                    BackgroundColor = GetTitleBackgroundColor(),
                    Children =
                    {
                        new Label { Text = GetTitle(), FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"], FontSize = 15, TextColor = Color.White },
                        new Label { Text = title, FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"], FontSize = 15, TextColor = Color.White }
                    }
                },
                new Grid
                {
                    Padding = 10,
                    ColumnSpacing = 5,
                    ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = 60 } },
                    Children =
                    {
                        entry.Apply(it =>
                        {
                            // Clearing the text also resets its colour through Entry_TextChanged,
                            // and focus is queued until the view is in place.
                            it.Text = "";
                            Device.BeginInvokeOnMainThread(() => it.Focus());
                        }),
                        new Button
                        {
                            Text = "OK",
                            FontSize = 13,
                            FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                            Padding = 0,
                            TextColor = Color.Black,
                            VerticalOptions = LayoutOptions.Center,
                            BackgroundColor = ButtonBackgroundOnWhiteColor,
                            Command = entry.ReturnCommand,
                            CommandParameter = entry
                        }.Apply(button => Grid.SetColumn(button, 1))
                    }
                }
            }
        }.Apply(view =>
        {
            // Extra rows go after the title and the entry, in the order given.
            foreach (var row in rows) view.Children.Add(row);
        });

        /// <summary>
        /// Opens the price editor. It builds the band from the current Price and the order book's
        /// Previous (0 when unknown), wires the entry's Return to btnDonePriceChanger_Clicked,
        /// fills the ladder and schedules its scroll.
        /// </summary>
        View GetPriceSelectorView(double translationX = 0)
        {
            // Must run before the entry can be validated, because IsValidPrice and
            // Entry_TextChanged read priceRange.
            priceRange = new PriceRange(Price, Store.OrderBookTwoColumn.GetState().Previous ?? 0);
            // A new command is assigned each time the selector opens.
            entryPrice.ReturnCommand = new Command(btnDonePriceChanger_Clicked);
            var ladder = new StackLayout { Spacing = 0 };
            AddPriceLadderRows(ladder);
            var scrollView = new ScrollView { HeightRequest = PRICE_SELECTOR_HEIGHT, Content = ladder };
            // The scroll is queued on the main thread, so it runs after the ScrollView is placed
            // in the tree.
            UpdateStackScrollPosition(scrollView);
            // A limit row is hidden when its value is 0, that is when no band exists.
            Grid LimitRow(string text, decimal limit) => new Grid
            {
                Padding = 10,
                IsVisible = limit != 0,
                Children = { new Label { Text = $"{text} {limit:N0}", FontSize = 13, TextColor = PageTextDialogColor, HorizontalTextAlignment = TextAlignment.Center } }
            };
            // Layout: the lower limit above the ladder, the upper limit below it, each tappable
            // through its Select…OnTap helper.
            return GetEntryView("Set Price (IDR)", entryPrice, translationX,
                LimitRow("Lower limit", priceRange.LLow).Apply(SelectLowerLimitOnTap),
                scrollView,
                LimitRow("Upper limit", priceRange.LHigh).Apply(SelectUpperLimitOnTap));
        }

        /// <summary>
        /// The quick-add buttons, three to a row.
        /// </summary>
        View GetAddVolumeView() => new Grid { Padding = 10, ColumnSpacing = 5 }.Apply(grid =>
        {
            // Buttons are placed in order, three per row.
            var buttons = new[] { BtnPlus5Vol, BtnPlus10Vol, BtnPlus25Vol, BtnPlus50Vol, BtnPlus100Vol, BtnPlus500Vol };
            // Column is i % 3 and row is i / 3; for example, i = 4 (+100) lands in column 1, row
            // 1.
            for (var i = 0; i < buttons.Length; i++) grid.Children.Add(buttons[i], i % 3, i / 3);
        });

        /// <summary>
        /// Sells all the lots of this stock that the account holds and has not yet put on sale.
        /// </summary>
        Button GetAllVolumeButton() => new Button
        {
            Text = $"All Volume ({availableLot:N0} Lot)",
            FontSize = 13,
            FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
            Margin = new Thickness(10, 0),
            TextColor = Color.Black,
            BackgroundColor = AllLimitButtonBackgroundColor,
            Command = new Command(() =>
            {
                // Sets the lots directly to the fetched available amount and returns to the form,
                // skipping the entry's validation.
                Lot = new Lot(availableLot, SharesPerLot);
                Content = GetFormView();
            })
        };

        /// <summary>
        /// Fills the total with what the limit or cash buys once the buy fee is added.
        /// </summary>
        Button GetTotalFromLimitButton(string text, Color color, string stockCode, Func<TradingLimitResponse, decimal> cash) => new Button
        {
            Text = text,
            FontSize = 13,
            FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
            Padding = 0,
            TextColor = Color.Black,
            BackgroundColor = color,
            Command = new Command(async () =>
            {
                // Asks for the trading limit, with the stock code for All Limit or default for All
                // Cash, and a 20-second token.
                try
                {
                    var tradingLimit = await AthenaClient.Current.GetTradingLimitAsync(
                        Store.AthenaSession.GetState().BrokerAccountId, new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token, stockCode);
                    // Only fills the entry; OK or Go then converts it to lots. For example, cash
                    // 10,000,000 with FeeBuy 0.0015 gives floor(10,000,000 / 1.0015) = 9,985,022.
                    // A failed or null response ends in the catch below.
                    entryTotal.Text = $"{Floor(cash(tradingLimit) / (1 + tradingLimit.FeeBuy))}";
                }
                catch
                {
                    DependencyService.Get<IToastMessage>().Show("Failed to Retreive Account Details.");
                }
            })
        };

        /// <summary>
        /// Plain volume editor with only the quick-add buttons. Sells use it when the portfolio has
        /// no available lots of the stock.
        /// </summary>
        View GetVolumeEntryView(double translationX = 0) =>
            GetEntryView("Set Volume (Lot)", entryVolume, translationX, GetAddVolumeView());

        /// <summary>
        /// Sell volume editor: the All Volume button above the quick-add buttons.
        /// </summary>
        View GetVolumeEntryView_Sell(double translationX = 0) =>
            GetEntryView("Set Volume (Lot)", entryVolume, translationX, GetAllVolumeButton(), GetAddVolumeView());

        /// <summary>
        /// Plain total editor with no helpers, for sells without available lots.
        /// </summary>
        View GetTotalEntryView(double translationX = 0) =>
            GetEntryView("Set Total (IDR)", entryTotal, translationX);

        /// <summary>
        /// Buy total editor: All Limit (CashT1) and All Cash (CashT3) side by side in one row.
        /// </summary>
        View GetTotalEntryView_Buy(double translationX = 0) =>
            GetEntryView("Set Total (IDR)", entryTotal, translationX, new Grid { Padding = 10, ColumnSpacing = 5 }.Apply(grid =>
            {
                // Passes the stock code so the limit is asked for this stock.
                grid.Children.Add(GetTotalFromLimitButton("All Limit", AllLimitButtonBackgroundColor, StockId.Code, limit => limit.CashT1), 0, 0);
                // Passes default for the stock code, as All Cash does in the volume editor.
                grid.Children.Add(GetTotalFromLimitButton("All Cash", AllCashButtonBackgroundColor, default, limit => limit.CashT3), 1, 0);
            }));

        /// <summary>
        /// Sell total editor: offers All Volume, which sets the lots rather than the total.
        /// </summary>
        View GetTotalEntryView_Sell(double translationX = 0) =>
            GetEntryView("Set Total (IDR)", entryTotal, translationX, GetAllVolumeButton());

        /// <summary>
        /// The order as it will be sent; the box turns this step off for later orders.
        /// </summary>
        View GetFormConfirmationView(double translationX = 0)
        {
            // One name and value line per order field, with the value right-aligned.
            View Row(string name, string value) => new Grid
            {
                Padding = 10,
                Children =
                {
                    new Label { Text = name, FontSize = 13, FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"], TextColor = PageTextDialogColor },
                    new Label { Text = value, FontSize = 13, FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"], TextColor = PageTextDialogColor, HorizontalTextAlignment = TextAlignment.End }
                }
            };
            // Shows code, price, volume, total, board and expiry from the current fields, as the
            // order will be sent.
            return new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 300,
                BackgroundColor = PageBackgroundDialogColor,
                TranslationX = translationX,
                Children =
                {
                    new StackLayout
                    {
                        // Title bar reads the action word above "Confirm Order".
                        Padding = 10,
                        BackgroundColor = GetTitleBackgroundColor(),
                        Children =
                        {
                            new Label { Text = GetTitle(), FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"], FontSize = 15, TextColor = Color.White },
                            new Label { Text = "Confirm Order", FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProRegular"], FontSize = 15, TextColor = Color.White }
                        }
                    },
                    Row("Code", StockId.Code),
                    Row("Price", $"{Price:N0} IDR"),
                    Row("Vol", $"{Lot.Value:N0} Lot"),
                    Row("Total", $"{Price * Lot.Shares.Value:N0} IDR"),
                    Row("Board", marketType.ToString()),
                    Row("Expiry", orderExpiry == OrderExpiry.DAY ? "Day" : "Session"),
                    new StackLayout
                    {
                        Orientation = StackOrientation.Horizontal,
                        Padding = 10,
                        Children =
                        {
                            new Grid { Children = { lblCheckedBoxBlankBlack, lblCheckedBoxBlankWhite, lblCheckedBoxChecked } },
                            new Label { Text = "Don't show this again", FontSize = 13, TextColor = PageTextDialogColor }
                        }
                    }.Apply(row => row.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            // Tapping anywhere in the row toggles the flag, then redraws the box.
                            ChangeSettingDontShow();
                            SetLabelCheckedDontShow();
                        })
                    })),
                    new Grid
                    {
                        Padding = new Thickness(10, 20, 10, 10),
                        ColumnDefinitions = { new ColumnDefinition(), new ColumnDefinition() },
                        Children =
                        {
                            new Button
                            {
                                // Cancel returns to the main form and leaves the setting as it
                                // was.
                                Text = "Cancel",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                TextColor = Color.Black,
                                BackgroundColor = ButtonBackgroundOnWhiteColor,
                                Command = new Command(() => Content = GetFormView())
                            },
                            new Button
                            {
                                Text = "CONFIRM",
                                FontSize = 13,
                                FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                                BackgroundColor = GetTitleBackgroundColor(),
                                Command = new Command(async () =>
                                {
                                    // The choice is saved only here, and CheckOrderValid is not
                                    // run again because it already ran before this view opened.
                                    if (isChecked) POST.Stores.AppSettings.ShowAddedConfirmationDialog = "0";
                                    await OnConfirmOrderAsync();
                                })
                            }.Apply(button => Grid.SetColumn(button, 1))
                        }
                    }
                }
            };
        }
    }
}
