/*
 * Code-behind for a Xamarin.Forms tabbed page whose tabs and controls come from its XAML, compiled
 * at build time and loaded when the page is constructed.
 */
using POST.DataSources;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace POST.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrderPage : TabbedPage
    {
        public OrderPage()
        {
            // Builds the XAML-defined tabs and controls, so code touching named elements must come
            // after this call.
            InitializeComponent();

            
        }       

        private void SwitchAccountButton_Clicked(object sender, EventArgs e)
        {
            
        }
    }
}
