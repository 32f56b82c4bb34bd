using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The sidebar's "Portfolio" page; its content comes with a later issue.
    /// </summary>
    public class PortfolioPage : ContentPage
    {
        public PortfolioPage()
        {
            Title = "Portfolio";
        }
    }
}
