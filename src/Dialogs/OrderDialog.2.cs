using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using POST.Constants;
using POST.DataSources;
using POST.DataSources.DataFeedMessages;
using POST.DataSources.DataFeedRequests;
using POST.DataSources.RemarksMessages.Responses;
using POST.Extensions;
using POST.Models;
using POST.Models.Primitives;
using POST.Services;
using POST.Stores;
using POST.ViewCells;
using Redux;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using Xamarin.Forms;

namespace POST.Dialogs
{
	public partial class OrderDialog : PopupPage
	{
		DataFeedClientStateManager<ClientState> _clientStateManager;
		List<IDisposable> _observers;
		public OrderAction Action { get; }
		public StockId StockId { get; }
		public decimal OpenPrice { get; private set; }
		public decimal Price { get; private set; } // Last price
		public bool PriceUnsure { get; private set; }
		public Lot Lot { get; private set; }
		public long SharesPerLot { get; private set; }
		MarketType marketType;
		OrderExpiry orderExpiry = OrderExpiry.DAY;
		Label lblStockCode;
		bool isFirst;

		public OrderDialog(OrderAction action, StockId stockId, decimal openPrice, decimal price, bool priceUnsure, long sharesPerLot, decimal volNet = 0)
		{
			isFirst = true;
			_observers = new List<IDisposable>();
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
			Lot = new Lot(volNet, sharesPerLot);
			SharesPerLot = sharesPerLot;
			marketType = stockId.MarketType;
			// Orders on the TN market start with session expiry. Every other market starts with
			// day expiry.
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

			// These must run after the checkbox and market labels exist, because both methods set
			// properties on them.
			SetLabelCheckedDontShow();
			setLblMarket();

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
			// Price, total and volume entries all share one TextChanged handler.
			entryPrice.TextChanged += EntryPrice_TextChanged;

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
					if (arg is Xamarin.Forms.Entry entryToTal)
					{
						if (string.IsNullOrWhiteSpace(entryToTal.Text))
						{
							DependencyService.Get<IToastMessage>().Show("Please enter total.");

						}
						else if (decimal.TryParse(entryToTal.Text, out decimal total))
						{
							// The total must be a whole number of at least 1. The lot count is
							// then rounded down, so any remainder that cannot buy a full lot is
							// dropped. For example, a total of 1,000,000 at a price of 1,250 with
							// 100 shares per lot gives floor(8) = 8 lots.
							if (total >= 1 && decimal.Remainder(total, 1) == 0)
							{
								// Price and SharesPerLot are divisors here, so a zero value for
								// either throws DivideByZeroException.
								Lot = new Lot(Math.Floor(total / SharesPerLot / Price), SharesPerLot);
								// The whole form is rebuilt so that every label reflects the new
								// Lot.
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
				it.TextChanged += EntryPrice_TextChanged;
				// The entry passes itself as the command parameter, so the return command can read
				// its text.
				it.ReturnCommandParameter = it;
			});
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
						// Pressing Go on an empty volume field falls back to one lot, which
						// matches the "1" placeholder.
						if (string.IsNullOrWhiteSpace(entry.Text))
						{
							Lot = new Lot(1, SharesPerLot);
							Content = GetFormView();
						}
						else if (decimal.TryParse(entry.Text, out decimal lot))
						{
							// The volume is a count of lots and must be a whole number of at least
							// 1. Fractional, zero or negative input only shows a toast and leaves
							// Lot unchanged.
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
				it.TextChanged += EntryPrice_TextChanged;
				it.ReturnCommandParameter = it;
			});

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

			OrderBookListView = new Xamarin.Forms.ListView(ListViewCachingStrategy.RecycleElement)
			{
				BackgroundColor = Constants.Colors.PageBackgroundDialogColor,
				RowHeight = 30
			};
			OrderBookListView.ItemTemplate = new DataTemplate(() => new OrderBookLevelTwoColumnCell());
			OrderBookListView.ItemTapped += OrderBookListView_ItemTapped;
			// The order book shows as refreshing until the first data arrives.
			OrderBookListView.IsRefreshing = true;

			lblStockCode = new Xamarin.Forms.Label
			{
				Text = StockId.Code,
				FontSize = 13,
				FontFamily = (OnPlatform<string>)Application.Current.Resources["DINProMedium"],
				Margin = new Thickness(0, 0, 10, 0),
				TextColor = Constants.Colors.PageTextDialogColor,
				HorizontalTextAlignment = Xamarin.Forms.TextAlignment.End
			};

			// The shared two-column book is cleared first so that levels from a previously shown
			// stock are not displayed for this one.
			Store.OrderBookTwoColumn.Clear(StockId);
			if (Store.StockById.GetState().TryGetValue(StockId, out var stock))
			{
				if (stock.Previous.HasValue)
				{
					Store.OrderBookTwoColumn.SetPrevious(stock.Previous.Value);
				}
			}
			// stock is still in scope after TryGetValue, and it is null or default when the stock
			// is not in the store.
			if (stock != null)
			{
				lblStockCode.TextDecorations = stock.TextDecoration;
			}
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
					// Both subscriptions are sent on every connect, so they are restored after a
					// reconnect.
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
								// Only the first quote is applied, and only when the caller passed
								// an unsure price and no order has been placed yet. After that,
								// isFirst stays false and later quotes only update the store.
								if (PriceUnsure && isFirst && !hasOrdered)
								{
									// An opening price of zero is read as unknown and replaced by
									// the quote's previous close.
									if (OpenPrice == 0)
									{
										// Previous.Value and Last.Value throw if the quote has no
										// value.
										OpenPrice = quoteMessage.Previous.Value;
									}
									Price = quoteMessage.Last.Value;
									lblPrice.Text = string.Format("{0:N0}", Price);
									// Total is the last price times the shares in the current lot.
									// For example, a price of 1,250 and 3 lots of 100 shares gives
									// 375,000.
									lblTotal.Text = string.Format("{0:N0}", Price * Lot.Shares.Value);
									isFirst = false;

								}
								Store.StockById.UpdateQuotes(new List<StockQuoteMessage> { quoteMessage });
								break;
							case OrderBookMessage orderBook:
								state.ThrottledDispatcher.Dispatch(orderBook);
								break;
						}
					};
					// The connection is started on the main thread. The client is returned before
					// the connection completes.
					Device.BeginInvokeOnMainThread(async () => await client.ConnectAsync());
					return client;
				});
			_clientStateManager.StartClient();

			_observers.Add(
				Store.StockById
					.Select(stockById => stockById.TryGetValue(StockId, out var stock2) ? stock2 : null)
					.Subscribe(stock2 =>
					{
						// LastOrPrevious lets the book be priced from the previous close before
						// any trade has occurred.
						if (stock2.LastOrPrevious.HasValue)
						{
							Store.OrderBookTwoColumn.SetLastPrice(stock2.LastOrPrevious.Value);
						}
						if (stock2.Previous.HasValue)
						{
							Store.OrderBookTwoColumn.SetPrevious(stock2.Previous.Value);
						}
						UpdateTitleView(stock2);
					}));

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
			// Remarks load in the background while the form is built. The form does not wait for
			// them.
			GetRemarks();
			Content = GetFormView();
		}
		/// <summary>
		/// This is a fire-and-forget load with a 10-second limit. Any failure, including a timeout,
		/// is swallowed and leaves remarksResponse unchanged.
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
		/// Adds lots to whatever the volume field holds. A field that is empty, or holds a fraction
		/// or a value below 1, is treated as zero lots, so +5 on "2.5" gives 5 lots. Text that does
		/// not parse at all shows a toast and keeps the previous Lot. For example, "10" with +25
		/// gives 35.
		/// </summary>
		void AddVolume(decimal addVol)
		{
			if (string.IsNullOrWhiteSpace(entryVolume.Text))
			{
				Lot = new Lot(addVol, SharesPerLot);
			}
			else if (decimal.TryParse(entryVolume.Text, out decimal lot))
			{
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
				DependencyService.Get<IToastMessage>().Show("Invalid volume.");
			}
			// This writes the resulting lot count back, even after a parse failure, which restores
			// the field to the last valid Lot.
			entryVolume.Text = Lot.Value.ToString();
		}

		/// <summary>
		/// isChecked selects which glyph set is visible. The blank box is two stacked squares,
		/// black with a smaller white one on top, and the checked box is a single accent-coloured
		/// glyph.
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
		/// This only flips the flag. SetLabelCheckedDontShow must be called afterwards to update
		/// the glyphs.
		/// </summary>
		private void ChangeSettingDontShow()
		{
			isChecked = !isChecked;
		}
	}
}
