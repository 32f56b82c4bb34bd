/*
 * Code-behind for a Xamarin.Forms cell whose view comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.ViewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CurrencyCell : ViewCell
    {
        public CurrencyCell()
        {
            // Builds the XAML-defined content; without it the cell shows nothing.
            InitializeComponent();
        }
    }
}
