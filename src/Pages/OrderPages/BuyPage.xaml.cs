/*
 * Code-behind for a Xamarin.Forms page whose layout comes wholly from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Pages.OrderPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BuyPage : ContentPage
	{
		public BuyPage ()
		{
			InitializeComponent ();
		}
	}
}
