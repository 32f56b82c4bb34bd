/*
 * Renders one order book price level as a cell with bid volume, price and ask volume labels, buy
 * and sell buttons and two volume bars. While the cell is shown, it subscribes to the store's
 * order book stream: changes to the previous price or best bid/ask recolour the cell, and changes
 * to the maximum volume resize the bars. The subscriptions are disposed when the cell disappears.
 * When the binding context changes, the cell reads the current store state once, so a newly bound
 * level is styled without waiting for a stream emission. Button clicks raise BuyClicked or
 * SellClicked with the level's price.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using POST.Models;
using POST.Models.Primitives;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderBookLevelCell : ViewCell
	{
		/// <summary>
		/// Holds the subscriptions made in OnAppearing so OnDisappearing can dispose them.
		/// </summary>
		readonly ICollection<IDisposable> _observers = new List<IDisposable>();
		const bool SUBTLE_HINT = false;

		public event OrderButtonEventHandler BuyClicked;

		public event OrderButtonEventHandler SellClicked;

		public OrderBookLevelCell()
		{
			InitializeComponent();
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			// The key is an anonymous object, which compares by value, so only a change in
			// Previous, BestBid or BestAsk gets through. The BindingContext check skips updates
			// while no level is bound.
			_observers.Add(Store.OrderBook.DistinctUntilChanged(orderBook => new { orderBook.Previous, orderBook.BestBid, orderBook.BestAsk }).Subscribe((OrderBook orderBook) =>
			{
				if (BindingContext is OrderBookLevel orderBookLevel)
				{
					this.UpdateTextColors(orderBookLevel, orderBook.Previous, orderBook.BestBid, orderBook.BestAsk);
				}
			}));

			_observers.Add(Store.OrderBook.DistinctUntilChanged(orderBook => orderBook.MaxVolume).Subscribe((OrderBook orderBook) =>
			{
				if (BindingContext is OrderBookLevel orderBookLevel)
				{
					this.UpdateBars(orderBookLevel, orderBook.MaxVolume);
				}
			}));
		}

		protected override void OnDisappearing()
		{
			foreach (var observer in _observers)
			{
				observer.Dispose();
			}
			// Clearing after disposing means the next OnAppearing adds only fresh subscriptions,
			// and old ones are never disposed twice.
			_observers.Clear();

			base.OnDisappearing();
		}

		void OrderBookLevelCell_BindingContextChanged(object sender, EventArgs e)
		{
			if (BindingContext is OrderBookLevel orderBookLevel)
			{
                var orderBook = Store.OrderBook.GetState();
                UpdateTextColors(orderBookLevel, orderBook.Previous, orderBook.BestBid, orderBook.BestAsk);
				UpdateBars(orderBookLevel, orderBook.MaxVolume);
			}
		}

		void UpdateTextColors(OrderBookLevel orderBookLevel, decimal? previous, Price bestBid, Price bestAsk)
		{
			// A level with no volume on either side dims all three labels to 0.4. Otherwise each
			// volume label is dimmed only when its own side is zero.
			if (decimal.Zero == orderBookLevel.BidVolume.Value && decimal.Zero == orderBookLevel.AskVolume.Value)
			{
				this.BidVolumeLabel.Opacity = 0.4;
				this.PriceLabel.Opacity = 0.4;
				this.AskVolumeLabel.Opacity = 0.4;
			}
			else
			{
				this.BidVolumeLabel.Opacity = orderBookLevel.BidVolume.Value > decimal.Zero ? 1 : 0.4;
				this.PriceLabel.Opacity = 1;
				this.AskVolumeLabel.Opacity = orderBookLevel.AskVolume.Value > decimal.Zero ? 1 : 0.4;
			}

			// && binds tighter than ||, so this reads (bestBid set and price ≤ bestBid) or price
			// equals bestAsk. For example, with bestBid 100 and bestAsk 101, levels 100 and below
			// and level 101 get the filled buy style.
			if (bestBid != null && orderBookLevel.Price <= bestBid || orderBookLevel.Price == bestAsk)
			{
				this.BuyButton.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["DangerColor"];
                this.BuyButton.TextColor = Color.White;
			}
			else
            {
                this.BuyButton.BackgroundColor = Color.Transparent;
				this.BuyButton.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["DangerColor"];
			}

			// Mirrors the buy rule: levels at or above the best ask, plus the best-bid level, get
			// the filled sell style.
			if (bestAsk != null && orderBookLevel.Price >= bestAsk || orderBookLevel.Price == bestBid)
			{
				this.SellButton.BackgroundColor = (Color)Xamarin.Forms.Application.Current.Resources["SuccessColor"];
				this.SellButton.TextColor = Color.White;
			}
			else
            {
                this.SellButton.BackgroundColor = Color.Transparent;
				this.SellButton.TextColor = (Color)Xamarin.Forms.Application.Current.Resources["SuccessColor"];
			}

			// The price is coloured against the previous value: higher uses the gain colour, lower
			// the lose colour, and equal the unchanged colour. With no previous value it is white.
			if (previous != null)
			{
				if (orderBookLevel.Price > (Price)previous.Value)
				{
					this.PriceLabel.TextColor = Constants.Colors.GainForeground;
				}
				else if (orderBookLevel.Price < (Price)previous.Value)
				{
					this.PriceLabel.TextColor = Constants.Colors.LoseForeground;
				}
				else
				{
					this.PriceLabel.TextColor = Constants.Colors.UnchangedForeground;
				}
			}
			else
			{
                this.PriceLabel.TextColor = Color.White;
			}
		}

		void UpdateBars(OrderBookLevel orderBookLevel, decimal maxVolume)
		{
			// maxVolume is raised to this level's volumes so neither bar ratio exceeds 100. For
			// example, maxVolume 50, bid 80 and ask 20 give max 80, a bid bar of 100 and an ask
			// bar of 25.
			if (maxVolume < orderBookLevel.BidVolume)
			{
				maxVolume = orderBookLevel.BidVolume;
			}

			if (maxVolume < orderBookLevel.AskVolume)
			{
				maxVolume = orderBookLevel.AskVolume;
			}

			decimal bidBarWidth = maxVolume > 0 ? orderBookLevel.BidVolume / maxVolume * 100 : 0;
			decimal askBarWidth = maxVolume > 0 ? orderBookLevel.AskVolume / maxVolume * 100 : 0;

			double bidWidth = (double)bidBarWidth;
			double bidInverseWidth = Math.Max((double)(100 - bidBarWidth), 0);
			double askWidth = (double)askBarWidth;
			double askInverseWidth = Math.Max((double)(100 - askBarWidth), 0);
			// Each bar and its spacer split the row in star proportions, for example a bid of 25
			// gives 25* and 75*. A zero share uses 1 absolute unit instead of a zero star.
			this.BidVolumeBar.Width = bidWidth > 0 ? new GridLength(bidWidth, GridUnitType.Star) : new GridLength(1, GridUnitType.Absolute);
			this.BidVolumeSpacer.Width = bidInverseWidth > 0 ? new GridLength(bidInverseWidth, GridUnitType.Star) : new GridLength(1, GridUnitType.Absolute);
			this.AskVolumeBar.Width = askWidth > 0 ? new GridLength(askWidth, GridUnitType.Star) : new GridLength(1, GridUnitType.Absolute);
			this.AskVolumeSpacer.Width = askInverseWidth > 0 ? new GridLength(askInverseWidth, GridUnitType.Star) : new GridLength(1, GridUnitType.Absolute);
		}

		void BuyButton_Clicked(object sender, EventArgs e)
		{
			if (this.BindingContext is OrderBookLevel orderBookLevel)
			{
				// Nothing is raised if the cell has no level bound.
				this.BuyClicked?.Invoke(this, new OrderButtonEventArgs(orderBookLevel.Price));
			}
		}

		void SellButton_Clicked(object sender, EventArgs e)
		{
			if (this.BindingContext is OrderBookLevel orderBookLevel)
			{
				this.SellClicked?.Invoke(this, new OrderButtonEventArgs(orderBookLevel.Price));
			}
		}
	}
}
