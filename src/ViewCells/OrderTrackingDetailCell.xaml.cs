/*
 * Colours the cell's grid when it appears: accent if its order tracking record's number, as text,
 * equals JsxId in the store's current state, otherwise the page background.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderTrackingDetailCell : ViewCell
    {
        public OrderTrackingDetailCell()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Any other or missing binding context leaves the background as it was.
            var ot = this.BindingContext as POST.Models.OrderTracking;

            if (ot != null)
            {
                if (ot.OrderNo.ToString() == Store.OrderTrackingStore.GetState().JsxId)
                {
                    grd.BackgroundColor = Constants.Colors.Accent;
                }
                else
                {
                    grd.BackgroundColor = Constants.Colors.PageBackgroundColor;
                }
                
            }

            base.OnAppearing();
        }
    }
}
