// Stands in for the Android implementations of the app's DependencyService interfaces (POST.Services):
// a toast and the share sheet show on the text screen; the last of each is kept for tests.
using System.Threading.Tasks;
using POST.Services;
using Xamarin.Forms;

[assembly: Dependency(typeof(POST.Host.ToastMessage))]
[assembly: Dependency(typeof(POST.Host.ShareDialog))]

namespace POST.Host
{
	public class ToastMessage : IToastMessage
	{
		public static string Last;

		public void Show(string message)
		{
			Last = message;
			Screen.Note("toast: " + message);
		}
	}

	public class ShareDialog : IShareDialog
	{
		public static (string Title, string Text, string Url) Last;

		public Task ShowAsync(string title, string text, string url = null)
		{
			Last = (title, text, url);
			Screen.Note("share: " + title + " | " + text + (url == null ? "" : " | " + url));
			return Task.CompletedTask;
		}
	}
}
