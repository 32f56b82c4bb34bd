/*
 * Code-behind for a Xamarin.Forms list cell whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.ViewCells.CorporateAction
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StockReverseViewCell : ViewCell
    {
        public StockReverseViewCell()
        {
            // Builds the views declared in XAML; named child elements are null until this runs.
            this.InitializeComponent();
        }
    }
}
