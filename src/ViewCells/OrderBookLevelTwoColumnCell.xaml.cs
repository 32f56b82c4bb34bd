using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrderBookLevelTwoColumnCell : ViewCell
	{
		/// <summary>
		/// One OrderBookLevelTwoColumn row: its price and queued volume.
		/// </summary>
		public OrderBookLevelTwoColumnCell()
		{
			InitializeComponent();
		}
	}
}
