/*
 * Shows a bound Stock in a compact list cell and turns taps and long presses on it into
 * StockCellEventArgs raised through two events. Each time the cell appears, OnAppearing refreshes
 * its labels from the stock. If the cell still shows the same stock code, it compares the new
 * rounded price with the displayed one and briefly flashes a gain or loss background. The
 * isBlinking field, shared by OnAppearing and blinkPriceBackgroundAsync, keeps flashes from
 * overlapping.
 */
using POST.Converters;
using POST.Models;
using System;
using System.Globalization;
using System.Threading.Tasks;
using XLabs.Forms.Behaviors;
using XLabs.Forms.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static POST.Constants.Colors;

namespace POST.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompactStockCell : ViewCell
    {
        public event StockCellEventHandler StockCellSingleTap;

        public event StockCellEventHandler StockCellLongPress;

        public CompactStockCell()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Attaches the given handlers at construction so the cell starts with its listeners;
        /// passing null adds no handler.
        /// </summary>
        public CompactStockCell(StockCellEventHandler StockCellSingleTap, StockCellEventHandler StockCellLongPress)
        {
            InitializeComponent();
            this.StockCellSingleTap += StockCellSingleTap;
            this.StockCellLongPress += StockCellLongPress;
        }

        /// <summary>
        /// The stock is read from BindingContext when the gesture happens, so a reused cell reports
        /// the stock it is bound to now. A non-Stock context raises nothing, and gesture types
        /// other than single tap and long press are ignored.
        /// </summary>
        private async void GesturesContentView_GestureRecognized(object sender, GestureResult e)
        {
            Stock stock = this.BindingContext as Stock;
            if (stock != null)
            {
                switch (e.GestureType)
                {
                    case GestureType.SingleTap:
                        StockCellSingleTap?.Invoke(this, new StockCellEventArgs(stock));
                        break;

                    case GestureType.LongPress:
                        StockCellLongPress?.Invoke(this, new StockCellEventArgs(stock));
                        break;
                }
            }
        }

        /// <summary>
        /// True while a flash runs; a price change arriving within that 500 ms window is dropped
        /// rather than restarting the flash.
        /// </summary>
        bool isBlinking;

        protected override void OnAppearing()
        {
            try
            {
                Stock stock = this.BindingContext as Stock;
                if (stock != null)
                {
                    this.lblStockCode.TextColor = stock.StockCodeForeground;
                    if (stock.IsInitialized)
                    {
                        // Previous is written only once the stock is initialized; otherwise the
                        // label keeps its earlier text.
                        this.lblPrevious.Text = (stock.Previous != null ? Convert.ToDecimal(stock.Previous).ToString("N0") : "");
                    }
                    if (stock.HasMagnitudes)
                    {
                        OrderOfMagnitudeConverter magnConverter = new OrderOfMagnitudeConverter();
                        this.lblVol.Text = (magnConverter.Convert(stock.Magnitudes.Volume.Value, typeof(string), null, CultureInfo.CurrentCulture)).ToString();
                        this.lblFreq.Text = (magnConverter.Convert(stock.Magnitudes.Frequency, typeof(string), null, CultureInfo.CurrentCulture)).ToString();
                        magnConverter = null;
                    }
                    else
                    {
                        this.lblVol.Text = "";
                        this.lblFreq.Text = "";
                    }

                    // A matching code means the same stock is being shown again, so the displayed
                    // price is the old value to compare against. A different code means a new
                    // binding, so labels are filled without a flash.
                    if (this.lblStockCode.Text == stock.Id.Code)
                    {
                        Decimal currentPrice;
                        // The old price was written with "N0", so this parse uses the current
                        // culture to read back its group separators, and the new price is rounded
                        // as "N0" rounds before the two are compared. If the label is empty or
                        // fails to parse, no flash happens and the labels are just filled.
                        if (Decimal.TryParse(this.lblLastOrPrevious.Text, out currentPrice))
                        {
                            // Example: 1234.5 rounds to 1235, which "N0" shows as "1,235". If the
                            // label already reads that, neither branch runs and the labels are
                            // left as they are.
                            var newPrice = Math.Round((Decimal)stock.LastOrPrevious, MidpointRounding.AwayFromZero);
                            if (newPrice > currentPrice)
                            {
                                blinkPriceBackgroundAsync(GainBackground);
                            }
                            else if (newPrice < currentPrice)
                            {
                                blinkPriceBackgroundAsync(LoseBackground);
                            }
                        }
                        else
                        {
                            SetPriceLabelForeground();
                        }
                    }
                    else
                    {
                        this.lblStockCode.Text = stock.Id.Code;
                        SetPriceLabelForeground();
                    }

                    this.lblStockCode.TextDecorations = stock.TextDecoration;
                }
            }
            catch (Exception)
            {

            }
            // Sits after the try so the base handler still runs when the refresh throws.
            base.OnAppearing();
        }

        /// <summary>
        /// Each missing value clears its label, and present values take ChangeForeground. The
        /// direct cast requires the context to be a Stock.
        /// </summary>
        private void SetPriceLabelForeground()
        {
            Stock stock = (Stock)this.BindingContext;
            if (stock.LastOrPrevious.HasValue)
            {
                this.lblLastOrPrevious.Text = ((Decimal)stock.LastOrPrevious).ToString("N0");
                this.lblLastOrPrevious.TextColor = stock.ChangeForeground;
            }
            else
            {
                this.lblLastOrPrevious.Text = "";
            }
            if (stock.ChangePercent != null)
            {
                // The escaped percent sign prints a literal "%" instead of scaling by 100, so 1.5
                // gives "+1.50%", -0.25 gives "-0.25%" and 0 gives "0.00%".
                this.lblChangePercent.Text = ((Decimal)stock.ChangePercent).ToString("+0.00\\%;-0.00\\%;0.00\\%");
                this.lblChangePercent.TextColor = stock.ChangeForeground;
            }
            else
            {
                this.lblChangePercent.Text = "";
            }
            if (stock.Change != null)
            {
                // The third section gives zero a plus sign, so 1500 gives "+1,500", -20 gives
                // "-20" and 0 gives "+0".
                this.lblChangePoint.Text = ((Decimal)stock.Change).ToString("+#,##0;-#,##0;+0");
                this.lblChangePoint.TextColor = stock.ChangeForeground;
            }
            else
            {
                this.lblChangePoint.Text = "";
            }
        }

        private void SetPriceLabelForegroundToWhite()
        {
            this.lblLastOrPrevious.TextColor = FieldValueDefaultColor;
        }

        /// <summary>
        /// Fills the labels, then switches the price to the default color so it stands out on the
        /// highlight. It shows the frame for 500 ms, then hides it.
        /// </summary>
        async void blinkPriceBackgroundAsync(Color colorBackground)
        {
            if (isBlinking) return;
            isBlinking = true;
            SetPriceLabelForeground();
            SetPriceLabelForegroundToWhite();
            this.frameHighlight.BackgroundColor = colorBackground;
            this.frameHighlight.IsVisible = true;
            await Task.Delay(500);
            this.frameHighlight.IsVisible = false;
            // Refills from the stock as it is after the delay, so values that changed during the
            // flash are shown with their usual colors.
            SetPriceLabelForeground();
            isBlinking = false;
        }
    }
}
