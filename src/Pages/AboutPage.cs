using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The sidebar's "About" page; its content comes with a later issue.
    /// </summary>
    public class AboutPage : ContentPage
    {
        public AboutPage()
        {
            Title = "About";
        }
    }
}
