/*
 * Xamarin.Forms list cell whose views are built from its compiled XAML layout on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.ViewCells.CorporateAction
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class RupsViewCell : ViewCell
	{
		public RupsViewCell()
		{
			InitializeComponent();
		}
	}
}
