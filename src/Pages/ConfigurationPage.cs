using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The sidebar's "Configuration" page; its content comes with a later issue.
    /// </summary>
    public class ConfigurationPage : ContentPage
    {
        public ConfigurationPage()
        {
            Title = "Configuration";
        }
    }
}
