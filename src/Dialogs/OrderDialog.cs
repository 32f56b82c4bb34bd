using System;
using System.Collections.Generic;
using System.Timers;
using Android.Graphics;
using Android.OS;
using Android.Support.V7.Widget;
using Android.Support.V7.Widget.Helper;
using Android.Views;
using Java.Lang;
using POST.CustomRenderers;
using POST.DataSources;
using POST.DataSources.MarketsService.Messages.Requests;
using POST.DataSources.MarketsService.Messages.Responses;
using POST.DataSources.RemarksMessages.Requests;
using POST.DataSources.RemarksMessages.Responses;
using POST.Helpers;
using POST.Models;
using POST.Models.MarketData;
using POST.Models.Primitives;
using POST.Renderers;
using POST.Sockets;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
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
        /// These constants take effect only where other members of this partial class use them.
        /// </summary>
        private const int PRICE_SPREAD_STEPS = 20;
        private const int PRICE_SELECTOR_HEIGHT = 280;

        public OrderAction Action { get; }

        private bool PriceUnsure;

        public StockId StockId { get; }
        /// <summary>
        /// OpenPrice, Price and Lot can only be set from inside this class, while marketType and
        /// orderExpiry are publicly settable.
        /// </summary>
        public decimal OpenPrice { get; private set; }
        public decimal Price { get; private set; }
        public Lot Lot { get; private set; }
        public long SharesPerLot { get; }
        public MarketType marketType { get; set; }
        public OrderExpiry orderExpiry { get; set; }

        private RemarksResponse remarksResponse;

        private Entry entryPrice;
        private Entry entryTotal;
        private Entry entryVolume;
        private Label lblPrice;
        private Label lblTotal;
        private Label lblVolume;
        private Label lblStockCode;
        private ListView OrderBookListView;
        bool _timerRunning;
        bool hasScrolled;
        bool isVisible;
        bool isFirst;
        bool hasOrdered;
        private IList<OrderBookLevelTwoColumn> lstOrderBookLevelTwoColumn;
        private Label lblRG;
        private Label lblTN;
        private Label lblDay;
        private Label lblSession;
        private Label lblCheckedBoxBlankBlack;
        private Label lblCheckedBoxBlankWhite;
        private Label lblCheckedBoxChecked;
        private bool isChecked;


        /// <summary>
        /// The title text, title colour and price colour all switch on Action, and Action has no
        /// setter, so they stay fixed for the life of the dialog.
        /// </summary>
        private string GetTitle()
        {
            switch (Action)
            {
                case OrderAction.Buy: return "BUY";
                case OrderAction.Sell: return "SELL";
                // Any OrderAction value other than Buy or Sell throws, so adding a new action
                // needs a new case here and in both colour methods.
                default: throw new System.NotImplementedException();
            }
        }

        private Color GetTitleBackgroundColor()
        {
            switch (Action)
            {
                // Buy takes the LoseBackground colour and Sell the GainBackground colour, so the
                // title colour is not matched by name to the action.
                case OrderAction.Buy: return Constants.Colors.LoseBackground;
                case OrderAction.Sell: return Constants.Colors.GainBackground;
                default: throw new System.NotImplementedException();
            }
        }

        /// <summary>
        /// Buy shows the price area on the bid background and Sell on the ask background, both in
        /// the white-theme colours.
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

        private DataFeedClientStateManager<ClientState> _clientStateManager;
        /// <summary>
        /// This field is readonly, so it must be assigned in a constructor, and the reference
        /// cannot be swapped afterwards.
        /// </summary>
        private readonly ICollection<IDisposable> _observers;

        private Label StockPriceLabel, StockChangeGlyphLabel, StockChangePercentLabel, StockChangePointLabel;
        private Button BtnPlus5Vol, BtnPlus10Vol, BtnPlus25Vol, BtnPlus50Vol, BtnPlus100Vol, BtnPlus500Vol;

    }
}
