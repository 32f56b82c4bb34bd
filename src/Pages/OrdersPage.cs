using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The sidebar's "Orders" page; its content comes with a later issue.
    /// </summary>
    public class OrdersPage : ContentPage
    {
        public OrdersPage()
        {
            Title = "Orders";
        }
    }
}
