/*
 * A list cell for an alert notice: when shown, it styles the stock code label with the decoration
 * of the matching stock from the store, and it turns single taps and long presses into events that
 * carry the bound notice.
 */
using POST.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AlertStockViewCell : ViewCell
    {
        public AlertStockViewCell()
        {
            InitializeComponent();
        }

        public event AlertCellEventHandler alertCellSingleTap;
        public event AlertCellEventHandler alertCellLongPress;

        protected override void OnAppearing()
        {
            base.OnAppearing();

            if (this.BindingContext is DataSources.AlertMessages.Responses.Notice item)
            {
                // The stock is looked up by the notice's stock id with market type RG; if there is
                // no entry, the label keeps its current decoration.
                if(Store.StockById.GetState().TryGetValue(new StockId(item.stockid, MarketType.RG), out Stock stock))
                {
                    lblStockCode.TextDecorations = stock.TextDecoration;
                }
            }
        }

        async void GesturesContentView_GestureRecognized(object sender, XLabs.Forms.Behaviors.GestureResult e)

        {
            var alert = this.BindingContext as DataSources.AlertMessages.Responses.Notice;
            // A binding context that isn't a Notice raises neither event, and gesture types other
            // than these two are ignored.
            if (alert != null)
            {
                switch (e.GestureType)
                {
                    case XLabs.Forms.Controls.GestureType.SingleTap:
                        alertCellSingleTap?.Invoke(this, new AlertCellEventArgs(alert));
                        break;

                    case XLabs.Forms.Controls.GestureType.LongPress:
                        alertCellLongPress?.Invoke(this, new AlertCellEventArgs(alert));
                        break;
                }
            }
        }
    }
}
