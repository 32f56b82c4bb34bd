using System.Threading.Tasks;

namespace POST.Services
{
    /// <summary>
    /// The platform's share sheet, registered with DependencyService.
    /// </summary>
    public interface IShareDialog
    {
        Task ShowAsync(string title, string message, string url = null);
    }
}
