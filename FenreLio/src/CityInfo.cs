namespace FenreLio
{
    /// <summary>
    /// населённый пункт из справочника сервера
    /// </summary>
    public class CityInfo
    {
        /// <summary>
        /// Id and Name are set only here; private setters keep both fixed after construction.
        /// </summary>
        public CityInfo(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
    }

    /// <summary>
    /// улица из справочника сервера
    /// </summary>
    public class StreetInfo
    {
        /// <summary>
        /// Same shape as CityInfo, with values fixed after construction.
        /// </summary>
        public StreetInfo(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; private set; }
        public string Name { get; private set; }
    }
}
