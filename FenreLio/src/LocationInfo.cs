namespace FenreLio
{
    /// <summary>
    /// район или город и обслуживающие его службы
    /// </summary>
    public class LocationInfo
    {
        /// <summary>
        /// infos is stored as passed. With no extra arguments it is an empty array, not null.
        /// </summary>
        public LocationInfo(string name, params ItemInfo[] infos)
        {
            Name = name;
            Infos = infos;
        }

        public string Name { get; private set; }
        public ItemInfo[] Infos { get; private set; }
    }
}
