using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using OrderStatus = POST.Models.OrderStatus;
using OrderTrackingHist = POST.Models.OrderTrackingHist;

namespace POST.Dialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderTrackingDialog
    {
        /// <summary>
        /// Private to this dialog and declares no fields, so its instances carry no data.
        /// </summary>
        private class ClientState
        {
            public ClientState()
            {

            }
        }
    }
}
