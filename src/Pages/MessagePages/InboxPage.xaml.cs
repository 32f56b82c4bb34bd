/*
 * A Xamarin.Forms content page whose layout is declared in XAML and compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Pages.MessagePages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class InboxPage : ContentPage
    {
        public InboxPage()
        {
            // Builds the controls declared in XAML, so named elements stay null until this call
            // runs.
            InitializeComponent();
        }

        public void Handle_ItemTapped(object sender, ItemTappedEventArgs e)
        {
        }
    }
}
