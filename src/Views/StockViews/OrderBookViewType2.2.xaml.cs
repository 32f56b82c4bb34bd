using POST.DataSources.DataFeedMessages;
using POST.Models;
using POST.Services.StockBoardServices;
using POST.ViewCells;
using POST.ViewModels;
using POST.ViewModels.MarketData;
using POST.ViewModels.StockModel;
using POST.Views.PopUp;
using Xamarin.Forms;

namespace POST.Views.StockViews
{
    public partial class OrderBookViewType2 : ContentView, IContentView_Stock
    {

        public StockId? StockId { get; set; }

        /// <summary>
        /// StockIdProperty declares StockOverviewView as its owner while the property lives on
        /// OrderBookViewType2, and the StockId CLR property uses a backing field instead of
        /// GetValue/SetValue, so bindings on it never reach the getter or setter.
        /// </summary>
        public static readonly BindableProperty StockIdProperty = BindableProperty.Create(propertyName: "StockId", returnType: typeof(StockId?), declaringType: typeof(StockOverviewView), defaultValue: default(StockId?), defaultBindingMode: BindingMode.TwoWay);

        class ClientState
        {
            public POST.Stores.ThrottledDispatcher<OrderBook, OrderBookMessage> ThrottledDispatcher { get; set; }
        }

        /// <summary>
        /// Every cell built by this template subscribes its price taps to this view's handlers, so
        /// tapping a bid price starts a buy and tapping an ask price starts a sell.
        /// </summary>
        private DataTemplate CreateOrderBookLevelTemplate()
        {
            return new DataTemplate(() =>
            {
                var cell = new OrderBookLevelCellType2();
                cell.BidPriceClicked += OrderBookLevelCellType2_BidPriceClicked;
                cell.AskPriceClicked += OrderBookLevelCellType2_AskPriceClicked;
                return cell;
            });
        }

    }

}
