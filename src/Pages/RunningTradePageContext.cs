/*
 * Runs the running-trade screen of RunningTradePage. A feed client built through
 * DataFeedClientStateManager subscribes to running trades, then passes only the trades of the
 * selected group's stocks into Stores.Store.RunningTrade. The list view shows that store's
 * collection and sets its page size to the rows that fit. OnPageAppearing rebuilds the group
 * picker, attaches the list, subscribes and starts the client; OnPageDisappearing stops the client
 * and disposes the subscriptions. Each appearance needs a matching disappearance, or subscriptions
 * accumulate in _observers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using POST.Constants;
using POST.DataSources;
using POST.DataSources.DataFeedMessages;
using POST.DataSources.DataFeedRequests;
using POST.Dialogs;
using POST.Models;
using POST.Pages.RunningTradeFilterPages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;

namespace POST.Pages
{
    public partial class RunningTradePage
    {
        /// <summary>
        /// Everything behind the page: its own feed client for running trades, the group picker,
        /// the trade list and the COMPOSITE title. The page's Store property hides the static Store
        /// here, so it is reached as Stores.Store.
        /// </summary>
        public class RunningTradePageContext
        {
            /// <summary>
            /// The picker's first entry; choosing it stores a null group, which shows every stock.
            /// </summary>
            private const string ALL_STOCKS = "All Stocks";
            /// <summary>
            /// Used both as the list's row height and as the divisor that turns list height into
            /// page size.
            /// </summary>
            private const int ROW_HEIGHT = 20;
            /// <summary>
            /// Applied when the store's page size is still 1, until SizeChanged supplies a measured
            /// one.
            /// </summary>
            private const int DEFAULT_PAGE_SIZE = 20;

            private readonly RunningTradePage _page;
            private readonly DataFeedClientStateManager<ClientState> _clientStateManager;
            private readonly ICollection<IDisposable> _observers = new List<IDisposable>();
            private readonly ListView _listView;

            public RunningTradePageContext(RunningTradePage page)
            {
                _page = page;

                // The lambda builds a client: it attaches the subscribe request and the trade
                // filter before connecting, so no event is missed.
                _clientStateManager = new DataFeedClientStateManager<ClientState>(new ClientState(), state =>
                {
                    var client = new DataFeedClient();
                    // Sent on every Connected event the client raises.
                    client.Connected += async sender => await sender.SendAsync(new SubscribeRunningTradeRequest());
                    client.DataReceived += (sender, arg) =>
                    {
                        // Only trades of the selected group's stocks are kept; no group shows all.
                        string group = Stores.Store.RunningTradeFilterGroupSelectedStore.GetState();
                        // The selected group is read per message, so a picker change applies to
                        // the next trade without reconnecting.
                        if (arg.Message is RunningTradeMessage message &&
                            (group == null || Stores.Store.CustomRunningTradeFilterStockIdsStore.GetState().isAnyStock(group, message.StockCode)))
                            Stores.Store.RunningTrade.AddTrade(message);
                    };
                    // Connecting is posted to the main thread and not awaited, so the client is
                    // returned before it is connected.
                    Device.BeginInvokeOnMainThread(async () => await client.ConnectAsync());
                    return client;
                });

                // The header's columns; each row copies their widths so that the row cells line up
                // under the header.
                ColumnDefinition[] columns = { page.Column0, page.Column1, page.Column2, page.Column3, page.Column4, page.Column5, page.Column6, page.Column7 };
                _listView = new ListView
                {
                    StyleId = "lstRunningTrade",
                    RowHeight = ROW_HEIGHT,
                    SeparatorVisibility = SeparatorVisibility.None,
                    BackgroundColor = Color.Transparent,
                    ItemTemplate = new DataTemplate(() => CreateTradeCell(columns)),
                };
                _listView.SizeChanged += (sender, e) =>
                {
                    // A zero height during layout is skipped. The cast truncates, so a 210-unit
                    // list gives 10 rows.
                    if (_listView.Height > 0) Stores.Store.RunningTrade.SetPageSize((int)(_listView.Height / ROW_HEIGHT));
                };
                // Placed in row 2 of grdRunningTrade, below the header rows.
                Grid.SetRow(_listView, 2);
            }

            public void OnPageAppearing()
            {
                // Any list left from an earlier appearance is removed first, so the grid holds
                // just this one.
                foreach (var oldListView in _page.grdRunningTrade.Children.OfType<ListView>().ToList())
                    _page.grdRunningTrade.Children.Remove(oldListView);
                _page.grdRunningTrade.Children.Add(_listView);

                // A selected group that has since been removed falls back to all stocks.
                var groups = Stores.Store.CustomRunningTradeFilterStockIdsStore.GetState();
                string selected = Stores.Store.RunningTradeFilterGroupSelectedStore.GetState();
                // The fallback is written back to the store so that the feed filter also sees no
                // group.
                if (selected != null && !groups.ContainsKey(selected))
                    Stores.Store.RunningTradeFilterGroupSelectedStore.Set(selected = null);
                // Rebuilt on each appearance, so groups added or removed on FilterGroupPage show
                // up here.
                var picker = new Picker
                {
                    StyleId = "FilterGroupPicker",
                    Title = "Filter Group",
                    ItemsSource = new[] { ALL_STOCKS }.Concat(groups.Keys).ToList(),
                    SelectedItem = selected ?? ALL_STOCKS,
                    TextColor = (Color)_page.GetResource("FieldValueDefaultColor"),
                    FontFamily = (string)_page.GetResource("DINProMedium"),
                };
                picker.SelectedIndexChanged += (sender, e) =>
                {
                    // Index 0 is All Stocks and is stored as null; any other index stores its
                    // group name. The trade list is cleared because the trades already in it were
                    // filtered for the old group.
                    Stores.Store.RunningTradeFilterGroupSelectedStore.Set(picker.SelectedIndex > 0 ? (string)picker.SelectedItem : null);
                    Stores.Store.RunningTrade.Clear();
                };
                _page.grdPicker.Children.Clear();
                _page.grdPicker.Children.Add(picker);

                // A page size of 1 is read as unset and replaced by the default.
                if (Stores.Store.RunningTrade.GetState().PageSize == 1)
                    Stores.Store.RunningTrade.SetPageSize(DEFAULT_PAGE_SIZE);

                // Clear replaces the collection, so the list follows the store's current one.
                _observers.Add(Stores.Store.RunningTrade.Subscribe(trades =>
                {
                    // Reassigned only when the store hands over a different collection, so
                    // ordinary updates do not reset the list.
                    if (_listView.ItemsSource != trades) _listView.ItemsSource = trades;
                }));
                _observers.Add(Stores.Store.IndexByCode.Subscribe(indices =>
                {
                    // The title changes only while the index map holds COMPOSITE.
                    if (indices.TryGetValue("COMPOSITE", out Index composite)) UpdateTitleView(composite);
                }));

                // Started after the list and the subscriptions are in place.
                _clientStateManager.StartClient();
            }

            public void OnPageDisappearing()
            {
                // Stopped first, so no further trades are added once the page leaves.
                _clientStateManager.StopClient();
                foreach (var observer in _observers)
                    observer.Dispose();
                // Emptied so that the next appearance starts with a fresh set.
                _observers.Clear();
            }

            public bool HasPopUpPages() => PopupNavigation.Instance.PopupStack.Count > 0;

            public async void EditFilterGroupButton_Clicked(RunningTradePage page)
            {
                await MainPage.NavigationPage.PushAsync(new FilterGroupPage());
            }

            public void BuyButton_Clicked(RunningTradePage page) => OpenStockSearch(page, "BuyButton");

            public void SellButton_Clicked(RunningTradePage page) => OpenStockSearch(page, "SellButton");

            private async void OpenStockSearch(RunningTradePage page, string caller)
            {
                // With no account, the selector popup is shown first.
                if (Stores.Store.AthenaSession.GetState()?.BrokerAccountId == null)
                    await PopupNavigation.Instance.PushAsync(new TradingAccountSelector());

                // The account is checked again after the selector, and no search opens while there
                // is still none.
                if (Stores.Store.AthenaSession.GetState()?.BrokerAccountId == null)
                    return;

                // The page stays disabled during the push, so a second tap cannot push another
                // search page.
                page.IsEnabled = false;
                await MainPage.NavigationPage.PushAsync(new StockSearchPage(caller));
                page.IsEnabled = true;
            }

            private void UpdateTitleView(Index composite)
            {
                // The last value is split in two: 7123 with decimals 45 shows as "7,123" and
                // ".045".
                _page.FlooredLastLabel.Text = string.Format("{0:N0}", composite.FlooredLast);
                _page.LastDecimalLabel.Text = string.Format(".{0:000}", composite.LastDecimals);
                // The glyph depends on the sign of the change and is empty when there is no
                // change.
                _page.StockChangeGlyphLabel.Text = composite.Change > 0 ? "\uF0DE" : composite.Change < 0 ? "\uF0DD" : "";
                // Both format sections are unsigned, so -12.5 shows as "12.50"; the direction
                // comes from the glyph and the colour.
                _page.StockChangePointLabel.Text = composite.Change.ToString("#,##0.00;#,##0.00");
                // Left blank when ChangePercent is null.
                _page.StockChangePercentLabel.Text = composite.ChangePercent is decimal percent ? string.Format("{0:N2}%", percent) : string.Empty;
                _page.FlooredLastLabel.TextColor = _page.StockChangeGlyphLabel.TextColor = _page.StockChangePointLabel.TextColor =
                    _page.StockChangePercentLabel.TextColor = composite.ChangeForeground;
            }

            /// <summary>
            /// A list row under the header's columns: TIME CODE PRICE +/- % LOT BUY SELL; the newest
            /// trade's row is lit. Rows the history has not filled yet stay blank.
            /// </summary>
            private ViewCell CreateTradeCell(ColumnDefinition[] columns)
            {
                var grid = new Grid { Padding = new Thickness(5, 0, 5, 0), ColumnSpacing = 2d, RowSpacing = 0d };
                // One label per header column; texts are filled in by the BindingContextChanged
                // handler below.
                var labels = new Label[columns.Length];
                for (int i = 0; i < columns.Length; i++)
                {
                    grid.ColumnDefinitions.Add(new ColumnDefinition { Width = columns[i].Width });
                    labels[i] = new Label
                    {
                        FontSize = 12,
                        FontFamily = (string)_page.GetResource("DINProRegular"),
                        VerticalOptions = LayoutOptions.Center,
                        HorizontalOptions = i < 2 ? LayoutOptions.Start : i < 6 ? LayoutOptions.End : LayoutOptions.Center,
                        TextColor = (Color)_page.GetResource("FieldValueDefaultColor"),
                    };
                    Grid.SetColumn(labels[i], i);
                    grid.Children.Add(labels[i]);
                }
                // Tints the background of the row whose trade has IsLastRecord set.
                grid.Triggers.Add(new DataTrigger(typeof(Grid))
                {
                    Binding = new Binding(nameof(Trade.IsLastRecord)),
                    Value = true,
                    Setters = { new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.Accent.MultiplyAlpha(0.3) } },
                });

                var cell = new ViewCell { View = grid };
                // Texts are set in code at each binding-context change, so a reused cell is
                // rewritten for its new trade.
                cell.BindingContextChanged += (sender, e) =>
                {
                    var trade = cell.BindingContext as Trade;
                    // A missing trade, or one with no stock code, gives eight null texts and a
                    // blank row.
                    bool shown = !string.IsNullOrEmpty(trade?.StockCode);
                    // The change format signs non-zero values: 25 gives "+25", -1500 gives
                    // "-1,500" and 0 gives "0".
                    string[] texts = shown
                        ? new[] { trade.Time.ToString("HH:mm:ss"), trade.StockCode, trade.Price.ToString("N0"), trade.Change.ToString("+#,##0;-#,##0;0"),
                                  trade.ChangePercent?.ToString("N2") ?? "", trade.VolumeLot.ToString("N0"), trade.BuyerCode, trade.SellerCode }
                        : new string[columns.Length];
                    Color change = !shown ? Color.Default : trade.Change > 0 ? Colors.GainForeground : trade.Change < 0 ? Colors.LoseForeground : Colors.UnchangedForeground;
                    for (int i = 0; i < labels.Length; i++)
                        labels[i].Text = texts[i];
                    // Only columns 1–4 (CODE, PRICE, +/-, %) take the change colour; the other
                    // labels keep their default colour.
                    for (int i = 1; i < 5; i++)
                        labels[i].TextColor = change;
                };
                return cell;
            }
        }
    }
}
