using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The sidebar's "Research" page; its content comes with a later issue.
    /// </summary>
    public class ResearchPage : ContentPage
    {
        public ResearchPage()
        {
            Title = "Research";
        }
    }
}
