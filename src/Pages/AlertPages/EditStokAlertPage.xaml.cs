using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Pages.AlertPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class EditStokAlertPage : ContentPage
    {
        public EditStokAlertPage()
        {
            // Must run before touching any named control; the x:Name fields stay null until the
            // XAML is loaded.
            InitializeComponent();

            Title = "Edit Alert";
        }

        /// <summary>
        /// Wired from the toolbar item's Clicked in XAML; renaming requires updating the markup.
        /// </summary>
        private void DeleteButton_Clicked(object sender, EventArgs e)
        {

        }

        private void btnSave_Clicked(object sender, EventArgs e)
        {

        }
    }
}
