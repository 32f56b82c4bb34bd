/*
 * Code-behind for a XAML view, compiled at build time, whose constructor loads its markup.
 */
using Xamarin.Forms.Xaml;

namespace POST.ViewCells {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CompactIndexCell {
        public CompactIndexCell()
        {
            InitializeComponent();
        }
    }
}
