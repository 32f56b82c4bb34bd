/*
 * Renders one order book level as a list cell, with bid and ask sides each showing broker, price,
 * volume and a horizontal volume bar. When the cell appears, it reads the shared order book state
 * from Store and fills itself from its binding context if that is an OrderBookLevelType2. Price
 * colors come from comparing against the previous price in that state. Bar widths scale against
 * the state's maximum volume, and the width changes are posted to the main thread.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using POST.Models;
using POST.Models.Primitives;
using POST.Constants;

namespace POST.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockAdvViewCell : ViewCell
    {
        public StockAdvViewCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on every appearance, so the cell reflects the Store state at that moment rather
        /// than when it was bound.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Both frames are hidden on each appearance, and nothing here shows them again.
            FrameAskPrice.IsVisible = false;
            FrameBidPrice.IsVisible = false;

            // Any other binding context leaves the labels as they were and only hides the frames.
            if (BindingContext is OrderBookLevelType2 orderBookLevel)
            {
                var orderBook = Store.OrderBook.GetState();
                UpdateCell(orderBookLevel, orderBook.Previous, orderBook.MaxVolume, orderBook.LastPrice);
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }

        /// <summary>
        /// The maxVolume argument is a copy, so raising it here does not change the Store state.
        /// With a state maximum of 800 and a BidVolume of 1000, the maximum becomes 1000, the bid
        /// bar gets 100 and the spacer gets 0.
        /// </summary>
        private void UpdateCell(OrderBookLevelType2 orderBookLevel, decimal? previous, decimal maxVolume, decimal? lastPrice)
        {
            // A null volume compares as false here, so it never raises the maximum.
            if (maxVolume < orderBookLevel.BidVolume)
            {
                maxVolume = (decimal)orderBookLevel.BidVolume;
            }
            if (maxVolume < orderBookLevel.AskVolume)
            {
                maxVolume = (decimal)orderBookLevel.AskVolume;
            }

            // A set BidPrice requires BidVolume to be set too, because BidVolume.Value throws on
            // null.
            if (orderBookLevel.BidPrice != null)
            {
                BidBrokerLabel.IsVisible = BidPriceLabel.IsVisible = BidGridVolume.IsVisible = BidVolumeLabel.IsVisible = true;

                BidVolumeLabel.Text = orderBookLevel.BidVolume.Value.ToString("N0");
                BidBrokerLabel.Text = orderBookLevel.BidBroker;
                BidPriceLabel.Text = orderBookLevel.BidPrice.Value.ToString("N0");
                // For example, with previous at 100, a bid of 105 shows the gain color, 95 the
                // lose color and 100 the unchanged color. With no previous price, the text is
                // white.
                if (previous != null)
                {
                    if (orderBookLevel.BidPrice > previous)
                    {
                        BidPriceLabel.TextColor = Colors.GainForeground;
                    }
                    else if (orderBookLevel.BidPrice < previous)
                    {
                        BidPriceLabel.TextColor = Colors.LoseForeground;
                    }
                    else
                    {
                        BidPriceLabel.TextColor = Colors.UnchangedForeground;
                    }
                }
                else
                {
                    BidPriceLabel.TextColor = Color.White;
                }

                // Bar share in percent. With BidVolume 250 and maxVolume 1000, the bar gets 25 and
                // the spacer gets 75. A zero maximum gives no bar.
                decimal tempBidBarWidth = maxVolume > 0 ? ((decimal)orderBookLevel.BidVolume / maxVolume) * 100 : 0;
                double bidBarWidth = (double)tempBidBarWidth;
                // Math.Max keeps the spacer weight from going negative.
                double bidSpacerWidth = (double)Math.Max((100 - tempBidBarWidth), 0);

                // Text and colors change right away, but the bar widths change later on the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Star weights as on the ask side; a zero weight falls back to 1 absolute unit.
                    BidVolumeBar.Width = bidBarWidth > 0 ? new GridLength(bidBarWidth, GridUnitType.Star) : new GridLength(1, GridUnitType.Absolute);
                    BidVolumeSpacer.Width = bidSpacerWidth > 0 ? new GridLength(bidSpacerWidth, GridUnitType.Star) : new GridLength(1, GridUnitType.Absolute);
                });
            }
            else
            {
                // An empty bid side hides all four bid elements, so nothing from the earlier
                // content stays visible.
                BidBrokerLabel.IsVisible = BidPriceLabel.IsVisible = BidGridVolume.IsVisible = BidVolumeLabel.IsVisible = false;
            }

            // The ask side follows the bid side, with the same rules for colors, bars and
            // visibility.
            if (orderBookLevel.AskPrice != null)
            {
                AskBrokerLabel.IsVisible = AskPriceLabel.IsVisible = AskGridVolume.IsVisible = AskVolumeLabel.IsVisible = true;

                AskPriceLabel.Text = orderBookLevel.AskPrice.Value.ToString("N0");
                AskBrokerLabel.Text = orderBookLevel.AskBroker;
                AskVolumeLabel.Text = orderBookLevel.AskVolume.Value.ToString("N0");
                if (previous != null)
                {
                    if (orderBookLevel.AskPrice > previous)
                    {
                        AskPriceLabel.TextColor = Colors.GainForeground;
                    }
                    else if (orderBookLevel.AskPrice < previous)
                    {
                        AskPriceLabel.TextColor = Colors.LoseForeground;
                    }
                    else
                    {
                        AskPriceLabel.TextColor = Colors.UnchangedForeground;
                    }
                }
                else
                {
                    AskPriceLabel.TextColor = Color.White;
                }

                // An AskVolume of 0 gives a bar weight of 0, which becomes 1 absolute unit, while
                // the spacer gets a star weight of 100.
                decimal tempAskBarWidth = maxVolume > 0 ? ((decimal)orderBookLevel.AskVolume / maxVolume) * 100 : 0;
                double askBarWidth = (double)tempAskBarWidth;
                double askSpacerWidth = (double)Math.Max((100 - tempAskBarWidth), 0);
                Device.BeginInvokeOnMainThread(() =>
                {
                    AskVolumeBar.Width = askBarWidth > 0 ? new GridLength(askBarWidth, GridUnitType.Star) : new GridLength(1, GridUnitType.Absolute);
                    AskVolumeSpacer.Width = askSpacerWidth > 0 ? new GridLength(askSpacerWidth, GridUnitType.Star) : new GridLength(1, GridUnitType.Absolute);
                });
            }
            else
            {
                AskBrokerLabel.IsVisible = AskPriceLabel.IsVisible = AskGridVolume.IsVisible = AskVolumeLabel.IsVisible = false;
            }
        }
    }
}
