/*
 * Restyles a completed-trade list cell each time it appears, using its bound trade: the action
 * label is coloured by the order action, and the stock code label takes the text decoration of the
 * matching stock in the app store.
 */
using POST.DataSources.AthenaMessages.Responses;
using POST.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TradeDoneViewCell : ViewCell
    {
        public TradeDoneViewCell()
        {
            this.InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // A binding context that is null or not a TradeDone leaves both labels untouched, so
            // they keep whatever styling they already had.
            var item = this.BindingContext as TradeDone;
            if (item != null)
            {
                switch (item.OrderAction)
                {
                    // Buy takes the loss colour and Sell the gain colour. Any other action resets
                    // to the default colour, so a reused cell does not keep an earlier buy or sell
                    // colour.
                    case OrderAction.Buy:
                        this.LblAction.TextColor = Constants.Colors.LoseBackground;
                        break;
                    case OrderAction.Sell:
                        this.LblAction.TextColor = Constants.Colors.GainBackground;
                        break;
                    default:
                        this.LblAction.TextColor = Constants.Colors.FieldValueDefaultColor;
                        break;
                }
                // Only the regular-market entry is looked up; a code missing from the store shows
                // no decoration, so a recycled cell drops the one of its previous row.
                if (Stores.Store.StockById.GetState().TryGetValue(new StockId(item.StockCode, MarketType.RG), out Stock stock))
                {
                    lblStockCode.TextDecorations = stock.TextDecoration;
                }
                else
                {
                    lblStockCode.TextDecorations = TextDecorations.None;
                }
            }
        }
    }
}
