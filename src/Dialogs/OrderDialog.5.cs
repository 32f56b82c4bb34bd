#region

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using System.Threading.Tasks;
using POST.Constants;
using POST.DataSources;
using POST.DataSources.AthenaMessages.Responses;
using POST.DataSources.DataFeedMessages;
using POST.DataSources.DataFeedRequests;
using POST.Extensions;
using POST.Helpers;
using POST.Models;
using POST.Models.Primitives;
using POST.Services;
using POST.Stores;
using POST.ViewCells;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using XLabs.Platform.Device;
using Label = Xamarin.Forms.Label;
using static System.Math;
using DataFeedMessageBase = POST.DataSources.DataFeedMessages.DataFeedMessageBase;
using Order = POST.Models.Order;
using Size = Xamarin.Forms.Size;

#endregion

namespace POST.Dialogs
{
    // ReSharper disable once ClassNeverInstantiated.Global
    public partial class OrderDialog : PopupPage
    {
        #region State

        /// <summary>
        /// Per-connection state that the data feed handlers share.
        /// </summary>
        private class ClientState
        {
            public ThrottledDispatcher<OrderBook, OrderBookMessage> ThrottledDispatcher { get; set; }
        }

        #endregion

        #region Constants

        private static readonly decimal MAX_ORDER_VOLUME = 50000;

        #endregion

        private async Task OnConfirmOrderAsync()
        {
            // Only Buy and Sell place an order. Any other action value returns without contacting
            // the broker.
            switch (Action)
            {
                case OrderAction.Buy:
                    try
                    {
                        // Disabling the page blocks a second tap from sending a duplicate order
                        // while the request is in flight. The finally block re-enables it on
                        // success, timeout and error alike.
                        IsEnabled = false;

                        // The token cancels the request after 20 seconds, which surfaces as
                        // OperationCanceledException. The broker may still have accepted the
                        // order, so both error paths ask the user to check the order list rather
                        // than retry.
                        var result =
                            await AthenaClient.Current.PlaceBuyOrderAsync(
                                Store.AthenaSession.GetState().BrokerAccountId,
                                StockId.Code,
                                marketType.ToString(),
                                Price, Lot.Value, (int)orderExpiry,
                                new CancellationTokenSource(TimeSpan.FromSeconds(20)).Token
                            );

                        // A null result shows no message, and the form stays as it was.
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
                        IsEnabled = true;
                    }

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
                        IsEnabled = true;
                    }
            }
        }

        #region UI State Event Handlers

        private void btnRG_Clicked()
        {
            marketType = MarketType.RG;
            setLblMarket();
        }

        private void btnTN_Clicked()
        {
            marketType = MarketType.TN;
            setLblMarket();
        }

        private void btnDAY_Clicked()
        {
            orderExpiry = OrderExpiry.DAY;
            setLblMarket();
        }

        private void btnSESSION_Clicked()
        {
            orderExpiry = OrderExpiry.SESSION;
            setLblMarket();
        }

        private void btnDonePrice_Clicked(object arg)
        {
            var entry = arg as Entry;
            if (entry == null) return;

            if (string.IsNullOrWhiteSpace(entry.Text))
            {
                DependencyService.Get<IToastMessage>().Show("Please enter total.");
                return;
            }

            decimal total;
            if (decimal.TryParse(entry.Text, out total))
            {
                // The total must be a positive whole number. A value such as 0.5 or 1500.25 is
                // rejected before any lot is computed.
                if (total < 1 || total % 1 != 0)
                {
                    DependencyService.Get<IToastMessage>().Show("Invalid total.");
                    return;
                }

                // Converts a money total into whole lots, rounding down so the order never exceeds
                // the entered total. For example, a total of 1,000,000 with 100 shares per lot at
                // a price of 2,500 gives 1,000,000 / 100 / 2,500 = 4 lots. A total below one lot's
                // cost gives 0 lots. Price must be non-zero here, because decimal division by zero
                // throws.
                Lot = new Lot(Math.Floor(total / SharesPerLot / Price), SharesPerLot);
                // The form is rebuilt so the lot count and derived totals shown match the new Lot.
                Content = GetFormView();
            }
            else
            {
                DependencyService.Get<IToastMessage>().Show("Invalid total.");
            }
        }

        private void entryTotalPrice_Focused(Entry it)
        {
            it.TextChanged += EntryPrice_TextChanged;
            it.ReturnCommandParameter = it;
        }

        private void btnDone_Clicked(object arg)
        {
            var entry = arg as Entry;
            if (entry == null) return;

            if (string.IsNullOrWhiteSpace(entry.Text))
            {
                // An empty volume field is not an error. It resets the order to a single lot.
                Lot = new Lot(1, SharesPerLot);
                Content = GetFormView();
                return;
            }

            decimal volume;
            if (decimal.TryParse(entry.Text, out volume))
            {
                // Volume is counted in lots and must be a whole number of at least 1.
                if (volume < 1 || volume % 1 != 0)
                {
                    DependencyService.Get<IToastMessage>().Show("Invalid volume.");
                    return;
                }

                Lot = new Lot(volume, SharesPerLot);
                Content = GetFormView();
            }
            else
            {
                DependencyService.Get<IToastMessage>().Show("Invalid volume.");
            }
        }

        private void entryVolume_Focused(Entry it)
        {
            it.TextChanged += EntryPrice_TextChanged;
            it.ReturnCommandParameter = it;
        }

        private void btnDonePriceChanger_Clicked()
        {
            // A typed price is accepted only if it parses and passes IsValidPrice. Otherwise Price
            // is left unchanged.
            if (decimal.TryParse(entryPrice.Text, out var price))
            {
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

        private void recenterArrowGrid_LLowRec(Xamarin.Forms.Grid grid)
        {
            grid.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // A zero lower limit means none is known, so the tap is ignored.
                    if (priceTmp.LLow != 0)
                    {
                        Price = priceTmp.LLow;
                        // Tints the tapped row as feedback before the form is rebuilt.
                        grid.BackgroundColor = Color.FromRgb(242, 242, 242);
                        Content = GetFormView();
                    }
                })
            });
        }

        private void recenterArrowGrid_LHighRec(Xamarin.Forms.Grid grid)
        {
            grid.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // A zero upper limit means none is known, so the tap is ignored.
                    if (priceTmp.LHigh != 0)
                    {
                        Price = priceTmp.LHigh;
                        grid.BackgroundColor = Color.FromRgb(242, 242, 242);
                        Content = GetFormView();
                    }
                })
            });
        }

        #endregion

        #region Price Changer

        private void UpdateSignHintPosition(StackLayout stackLayout)
        {
            // Builds one tappable row for each price in the spread around the current price.
            // Tapping a row selects that price.
            priceTmp.Spread(PRICE_SPREAD_STEPS)
                .Select(price =>
                {
                    var grid = new Grid
                    {
                        Padding = new Thickness(10),
                        HeightRequest = 30
                    };

                    // The check mark marks the row equal to the currently chosen price.
                    grid.Children.Add(new Label
                    {
                        Text = price.Value == Price ? "✓" : "",
                        TextColor = Colors.PageTextDialogColor
                    });
                    grid.Children.Add(new Label
                    {
                        Text = $"{price.Value:N0}",
                        FontSize = 13,
                        FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["DINProMedium"],
                        TextColor = Colors.PageTextDialogColor,
                        HorizontalTextAlignment = TextAlignment.End,
                        Margin = new Thickness(0, 0, 40, 0)
                    });
                    grid.Children.Add(new Label
                    {
                        Text = "IDR",
                        FontSize = 13,
                        FontFamily = (string)(OnPlatform<string>)Application.Current.Resources["DINProRegular"],
                        TextColor = Colors.PageTextDialogColor,
                        HorizontalTextAlignment = TextAlignment.End
                    });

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

        private void UpdateStackScrollPosition(ScrollView scrollView)
        {
            // Scrolling is queued on the main thread so it runs after the price rows have been
            // added to the layout.
            Device.BeginInvokeOnMainThread(async () =>
            {
                var spread = priceTmp.Spread(PRICE_SPREAD_STEPS).ToList();
                var less = spread.Count(p => p.Value < Price);

                // Scrolls so the selected price sits near the middle of the list. The offset comes
                // from the number of rows priced below it, at 50 per row minus 115. For example, 5
                // lower rows gives 250 - 115 = 135. With 2 or fewer lower rows the offset would be
                // negative, so it is clamped to the top.
                var y = Max(less * 50 - 115, 0);

                await scrollView.ScrollToAsync(0, y, false);
            });
        }

        #endregion

        #region Market Data

        #region Client

        private DataFeedClient ConnectDataFeedOfThisPage(ClientState state)
        {
            var client = new DataFeedClient();

            // Subscriptions are sent from the Connected handler, so they are issued again on every
            // connection of this client.
            client.Connected += async sender =>
            {
                await sender.SendAsync(new SubscribeStockQuoteRequest(StockId));
                await sender.SendAsync(new SubscribeOrderBookRequest(StockId));
            };

            client.DataReceived += (sender, arg) =>
            {
                switch (arg.Message)
                {
                    case StockQuoteMessage stockQuote:
                        // Only the first quote seeds the price, and only while the price is unsure
                        // and no order has been placed. Later quotes never overwrite a price the
                        // user has picked.
                        if (PriceUnsure && isFirst && !hasOrdered)
                        {
                            // The open price is taken from the previous close once and then kept
                            // for the rest of the dialog.
                            if (OpenPrice == 0) OpenPrice = stockQuote.Previous.Value;
                            Price = stockQuote.Last.Value;

                            lblPrice.Text = $"{Price:N0}";
                            // The total is the price times the share count, not the lot count.
                            lblTotal.Text = $"{Price * Lot.Shares.Value:N0}";

                            isFirst = false;
                        }

                        // Every quote updates the shared store, including the one that seeded the
                        // price.
                        Store.StockById.UpdateQuotes(new List<StockQuoteMessage> { stockQuote });
                        break;

                    // Order book messages go through the throttled dispatcher instead of updating
                    // the store per message, which limits how often the book is redrawn.
                    case OrderBookMessage orderBook: state.ThrottledDispatcher.Dispatch(orderBook); break;
                }
            };

            // Connecting is queued on the main thread and not awaited, so the client is returned
            // before it is connected.
            Device.BeginInvokeOnMainThread(async () => { await client.ConnectAsync(); });

            return client;
        }

        #endregion

        private Stock GetStock(IReadOnlyDictionary<StockId, Stock> stockById)
        {
            // Returns null when the stock is not in the dictionary, so callers must check for
            // null.
            if (!stockById.TryGetValue(StockId, out var stock))
            {
                return null;
            }

            return stock;
        }

        private void handleStock(Stock stock2)
        {
            // The store is updated only with values that are present, so a stock lacking a last or
            // previous price keeps the store's existing values.
            if (stock2.LastOrPrevious.HasValue) Store.OrderBookTwoColumn.SetLastPrice(stock2.LastOrPrevious.Value);
            if (stock2.Previous.HasValue) Store.OrderBookTwoColumn.SetPrevious(stock2.Previous.Value);

            UpdateTitleView(stock2);
        }

        #endregion

        /// <summary>
        /// Each quick button adds a fixed number of lots through AddVolume.
        /// </summary>
        private void btnVol5_Clicked() { AddVolume(5); }
        private void btnVol10_Clicked() { AddVolume(10); }
        private void btnVol25_Clicked() { AddVolume(25); }
        private void btnVol50_Clicked() { AddVolume(50); }
        private void btnVol100_Clicked() { AddVolume(100); }
        private void btnVol500_Clicked() { AddVolume(500); }
    }
}
