namespace POST.Services
{
    /// <summary>
    /// The platform's short on-screen message, registered with DependencyService.
    /// </summary>
    public interface IToastMessage
    {
        void Show(string message);
    }
}
