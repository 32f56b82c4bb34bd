/*
 * Renders one row of a two-sided order book in a list cell and turns taps on its bid or ask price
 * into events that carry that price. When the cell appears or is rebound, it hides both last-price
 * frames and reads the shared order book state from Store.OrderBook. It then hands that state's
 * previous price, maximum volume and last price to UpdateCell. UpdateCell fills each side's
 * labels, colours the price, shows the frame when the price equals the last price, and sizes a
 * proportional volume bar. The tap commands read BindingContext when the tap happens, so a
 * recycled cell reports the price of the row bound at that moment.
 */
using Newtonsoft.Json;
using POST.Models;
using POST.Models.Primitives;
using POST.Constants;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompleteBookViewCell : ViewCell
    {
        /// <summary>
        /// Raised when the bid price label is tapped, with the bound row's BidPrice as the payload;
        /// AskPriceClicked works the same way for the ask side.
        /// </summary>
        public event OrderButtonEventHandler BidPriceClicked;
        public event OrderButtonEventHandler AskPriceClicked;

        const bool SUBTLE_HINT = false;

        public CompleteBookViewCell()
        {
            InitializeComponent();

            BidPriceLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    // If the context is not an OrderBookLevelType2, for example null between
                    // rebinds, the tap does nothing.
                    var orderBookLevel = BindingContext as OrderBookLevelType2;
                    if (orderBookLevel != null)
                    {
                        BidPriceClicked?.Invoke(this, new OrderButtonEventArgs(orderBookLevel.BidPrice));
                    }
                })
            });

            AskPriceLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    var orderBookLevel = BindingContext as OrderBookLevelType2;
                    if (orderBookLevel != null)
                    {
                        AskPriceClicked?.Invoke(this, new OrderButtonEventArgs(orderBookLevel.AskPrice));
                    }
                })
            });
        }

        /// <summary>
        /// Subscribes the given handlers before the tap recognizers exist, so the first tap already
        /// reaches them; a null handler adds no subscriber.
        /// </summary>
        public CompleteBookViewCell(OrderButtonEventHandler bidPriceClicked, OrderButtonEventHandler askPriceClicked) : base()
        {
            InitializeComponent();

            this.BidPriceClicked += bidPriceClicked;
            this.AskPriceClicked += askPriceClicked;

            BidPriceLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    var orderBookLevel = BindingContext as OrderBookLevelType2;
                    if (orderBookLevel != null)
                    {
                        BidPriceClicked?.Invoke(this, new OrderButtonEventArgs(orderBookLevel.BidPrice));
                    }
                })
            });

            AskPriceLabel.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    var orderBookLevel = BindingContext as OrderBookLevelType2;
                    if (orderBookLevel != null)
                    {
                        AskPriceClicked?.Invoke(this, new OrderButtonEventArgs(orderBookLevel.AskPrice));
                    }
                })
            });
        }

        /// <summary>
        /// Both frames are hidden first because UpdateCell only ever sets them visible; without the
        /// reset, a recycled cell would keep the last-price highlight of its previous row.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            this.FrameAskPrice.IsVisible = false;
            this.FrameBidPrice.IsVisible = false;

            var orderBookLevel = BindingContext as OrderBookLevelType2;

            if (orderBookLevel != null)
            {
                var state = Store.OrderBook.GetState();

                UpdateCell(orderBookLevel, state.Previous, state.MaxVolume, state.LastPrice);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        protected override void OnBindingContextChanged()
        {
            // Because this calls OnAppearing, every rebind repeats the reset of the frames and the
            // full refresh from the current store state.
            base.OnBindingContextChanged();
            // A recycled cell gets its new row here without appearing again.
            OnAppearing();
        }

        /// <summary>
        /// The maximum from the state is raised to this row's own bid and ask volumes. For example,
        /// with a state maximum of 800 and a bid volume of 1,000, the maximum becomes 1,000, so the
        /// ratio stays at or below one. A null volume compares as false and leaves the maximum
        /// unchanged.
        /// </summary>
        void UpdateCell(OrderBookLevelType2 orderBookLevel, decimal? previous, decimal maxVolume, decimal? lastPrice)
        {
            if (maxVolume < orderBookLevel.BidVolume)
            {
                maxVolume = (decimal)orderBookLevel.BidVolume;
            }
            if (maxVolume < orderBookLevel.AskVolume)
            {
                maxVolume = (decimal)orderBookLevel.AskVolume;
            }

            if (orderBookLevel.BidPrice != null)
            {
                this.BidFrequencyLabel.IsVisible = true;
                this.BidPriceLabel.IsVisible = true;
                this.BidGridVolume.IsVisible = true;
                this.BidVolumeLabel.IsVisible = true;
                // When a bid price is present, BidVolume and BidFrequency must also have values,
                // because .Value is read on both.
                this.BidVolumeLabel.Text = orderBookLevel.BidVolume.Value.ToString("N0");
                this.BidFrequencyLabel.Text = orderBookLevel.BidFrequency.Value.ToString("N0");
                this.BidPriceLabel.Text = orderBookLevel.BidPrice.Value.ToString("N0");

                // The frame marks the bid level that matches the last price; it stays hidden when
                // there is no last price.
                if ((lastPrice != null) && (orderBookLevel.BidPrice.Value == lastPrice))
                {
                    this.FrameBidPrice.IsVisible = true;
                }

                // Colours against the state's previous price: for example, a bid of 105 against a
                // previous price of 100 is a gain, 95 is a loss and 100 is unchanged. With no
                // previous price, the text is plain white.
                if (previous != null)
                {
                    if (orderBookLevel.BidPrice > previous.Value)
                    {
                        this.BidPriceLabel.TextColor = Colors.GainForeground;
                    }
                    else if (orderBookLevel.BidPrice < previous.Value)
                    {
                        this.BidPriceLabel.TextColor = Colors.LoseForeground;
                    }
                    else
                    {
                        this.BidPriceLabel.TextColor = Colors.UnchangedForeground;
                    }
                }
                else
                {
                    this.BidPriceLabel.TextColor = Color.White;
                }

                // Bar share of the row as a percentage of the largest volume; e.g. bid 250 against
                // max 1,000 gives 25, so bar and spacer get stars 25:75. maxVolume was raised
                // above to at least this level's own volumes, so bidf never exceeds 100; a zero
                // maximum gives no bar.
                var bidf = maxVolume > 0 ? ((decimal)orderBookLevel.BidVolume / maxVolume) * 100m : 0;

                var bidBarWidth = (double)bidf;
                var bidSpacerWidth = Math.Max((double)(100m - bidf), 0);
                // The widths are computed into locals first, and the grid changes are queued to
                // the UI thread. A zero share becomes one absolute unit instead of zero stars: a
                // zero volume gives a one-unit bar and a 100-star spacer.
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.BidVolumeBar.Width = bidBarWidth > 0 ? new GridLength(bidBarWidth, GridUnitType.Star) : new GridLength(1, GridUnitType.Absolute);
                    this.BidVolumeSpacer.Width = bidSpacerWidth > 0 ? new GridLength(bidSpacerWidth, GridUnitType.Star) : new GridLength(1, GridUnitType.Absolute);
                });
            }
            else
            {
                // Only visibility is cleared for a missing bid; text, colour and bar widths from
                // an earlier row stay in place while hidden.
                this.BidFrequencyLabel.IsVisible = false;
                this.BidPriceLabel.IsVisible = false;
                this.BidGridVolume.IsVisible = false;
                this.BidVolumeLabel.IsVisible = false;
            }

            if (orderBookLevel.AskPrice != null)
            {
                this.AskFrequencyLabel.IsVisible = true;
                this.AskPriceLabel.IsVisible = true;
                this.AskGridVolume.IsVisible = true;
                this.AskVolumeLabel.IsVisible = true;
                // As on the bid side, a present AskPrice requires AskFrequency and AskVolume to
                // have values.
                this.AskPriceLabel.Text = orderBookLevel.AskPrice.Value.ToString("N0");
                this.AskFrequencyLabel.Text = orderBookLevel.AskFrequency.Value.ToString("N0");
                this.AskVolumeLabel.Text = orderBookLevel.AskVolume.Value.ToString("N0");

                if ((lastPrice != null) && (orderBookLevel.AskPrice.Value == lastPrice))
                {
                    this.FrameAskPrice.IsVisible = true;
                }

                if (previous != null)
                {
                    if (orderBookLevel.AskPrice > previous.Value)
                    {
                        this.AskPriceLabel.TextColor = Colors.GainForeground;
                    }
                    else if (orderBookLevel.AskPrice < previous.Value)
                    {
                        this.AskPriceLabel.TextColor = Colors.LoseForeground;
                    }
                    else
                    {
                        this.AskPriceLabel.TextColor = Colors.UnchangedForeground;
                    }
                }
                else
                {
                    this.AskPriceLabel.TextColor = Color.White;
                }

                // Mirrors the bid bar: an ask volume of 1,000 against a maximum of 1,000 gives
                // 100, so the spacer falls to zero and is drawn as one absolute unit.
                var askf = maxVolume > 0 ? ((decimal)orderBookLevel.AskVolume / maxVolume) * 100m : 0;

                var askBarWidth = (double)askf;
                var askSpacerWidth = Math.Max((double)(100m - askf), 0);
                Device.BeginInvokeOnMainThread(() =>
                {
                    this.AskVolumeBar.Width = askBarWidth > 0 ? new GridLength(askBarWidth, GridUnitType.Star) : new GridLength(1, GridUnitType.Absolute);
                    this.AskVolumeSpacer.Width = askSpacerWidth > 0 ? new GridLength(askSpacerWidth, GridUnitType.Star) : new GridLength(1, GridUnitType.Absolute);
                });
            }
            else
            {
                // Hides the ask column when there is no ask price, leaving the bid side as it is.
                this.AskFrequencyLabel.IsVisible = false;
                this.AskPriceLabel.IsVisible = false;
                this.AskGridVolume.IsVisible = false;
                this.AskVolumeLabel.IsVisible = false;
            }
        }
    }
}
