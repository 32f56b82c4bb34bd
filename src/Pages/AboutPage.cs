/*
 * Shows the assembly's name and a three-part version, both read once from the assembly metadata;
 * Version is also sent with feedback from the help page.
 */
using Xamarin.Forms;

namespace POST.Pages
{
    /// <summary>
    /// The sidebar's "About" page: the app's name and version.
    /// </summary>
    public class AboutPage : ContentPage
    {
        static readonly System.Reflection.AssemblyName AppAssembly = typeof(AboutPage).Assembly.GetName();

        public static string Version => AppAssembly.Version.ToString(3);

        public AboutPage()
        {
            Title = "About";
            Content = new StackLayout
            {
                Padding = new Thickness(20),
                VerticalOptions = LayoutOptions.Center,
                Children =
                {
                    new Label { Text = AppAssembly.Name, FontSize = 24, HorizontalTextAlignment = TextAlignment.Center },
                    new Label { Text = "Version " + Version, HorizontalTextAlignment = TextAlignment.Center },
                }
            };
        }
    }
}
