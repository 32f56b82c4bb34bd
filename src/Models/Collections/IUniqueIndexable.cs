namespace POST.Models
{
    /// <summary>
    /// An item with a stable id that can take over the data of a newer copy of itself.
    /// </summary>
    public interface IUniqueIndexable<T>
    {
        T Id { get; }

        void UpdateWith(object obj);
    }
}
