using System.Timers;
using POST.ViewModels;
using POST.Pages.OrderPages;
using POST.DataSources;
using POST.DataSources.DataFeedMessages;
using POST.Extensions;
using POST.Models;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static POST.DataSources.DataFeedClient;

namespace POST.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class RunningTradePage : ContentPage
    {
        /// <summary>
        /// Nested state holder for this page; it declares no members, so it currently carries no
        /// per-client data.
        /// </summary>
        private class ClientState
        {
        }

        public RunningTradePage()
        {
            // Builds the compiled XAML tree; named elements are null until this runs.
            InitializeComponent();
        }

        
        
    }
}
