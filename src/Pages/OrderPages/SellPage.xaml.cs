/*
 * Code-behind for a Xamarin.Forms page with no logic beyond loading its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Pages.OrderPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SellPage : ContentPage
    {
        public SellPage()
        {
            InitializeComponent();
        }
    }
}
