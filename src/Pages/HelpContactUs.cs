using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The sidebar's "Help & Contact Us" page; its content comes with a later issue.
    /// </summary>
    public class HelpContactUs : ContentPage
    {
        public HelpContactUs()
        {
            Title = "Help & Contact Us";
        }
    }
}
