namespace galnevex.Services.Models
{
    /// <summary>
    /// An id with its display name, as in a list of school years.
    /// </summary>
    public class NamedItem<T>
    {
        public NamedItem() { }

        public NamedItem(T id, string name)
        {
            Id = id;
            Name = name;
        }

        public T Id { get; set; }
        public string Name { get; set; }
    }
}
