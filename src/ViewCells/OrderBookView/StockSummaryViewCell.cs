/*
 * Fills one broker row of a stock summary when the cell appears, copying the broker code, volume
 * values and colors from the bound StockSummaryLevel. Volumes are shortened by an
 * order-of-magnitude converter.
 */
namespace POST.ViewCells.OrderBookView {
    [Xamarin.Forms.Xaml.XamlCompilationAttribute(Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class StockSummaryViewCell : Xamarin.Forms.ViewCell {
        public StockSummaryViewCell() {
            this.InitializeComponent();
        }

        protected override void OnAppearing() {
            // If the binding context is missing or another type, the cast yields null and the
            // labels keep their current text.
            var data = base.BindingContext as POST.Models.StockSummaryLevel;
            if (data != null) {
                // Any exception is swallowed, so labels already set stay updated and the later
                // ones are left unchanged.
                try {
                    this.lblBrokerCode.Text = data.BrokerCode;
                    this.lblBrokerCode.TextColor = data.Broker_Foreground;
                    POST.Converters.OrderOfMagnitudeConverter converter = new POST.Converters.OrderOfMagnitudeConverter();
                    this.lblBVol.Text = converter.Convert(data.Total_Buy_Volume, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture).ToString();
                    this.lblSVol.Text = converter.Convert(data.Total_Sell_Volume, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture).ToString();
                    this.lblNet.Text = converter.Convert(data.Net_Volume, typeof(string), null, System.Globalization.CultureInfo.CurrentCulture).ToString();
                    this.lblNet.TextColor = data.Net_Volume_Foreground;
                }
                catch (System.Exception) {
                }
            }
            // The base call runs after the labels are filled, whether or not data was present.
            base.OnAppearing();
        }
    }
}
