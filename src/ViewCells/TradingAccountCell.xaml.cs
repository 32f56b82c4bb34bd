/*
 * Code-behind for a Xamarin.Forms cell whose layout is defined in XAML.
 */
using Xamarin.Forms;

namespace POST.ViewCells
{
	public partial class TradingAccountCell : ViewCell
	{
		public TradingAccountCell()
		{
			// Loads the XAML-declared views; named elements are unset until this runs.
			InitializeComponent();
		}
	}
}
