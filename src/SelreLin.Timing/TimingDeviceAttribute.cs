namespace SelreLin.Timing
{
    /// <summary>
    /// Timing device atribute
    /// </summary>
    public class TimingDeviceAttribute : Attribute
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">Device name</param>
        /// <param name="defaultType">Default timing type</param>
        /// <param name="otherTypes">Other timing types</param>
        public TimingDeviceAttribute(string name, TimingType defaultType, params TimingType[] otherTypes)
        {
            Name = name;
            DefaultType = defaultType;

            var types = new List<TimingType>(otherTypes);
            // The default type is added when it is missing from otherTypes. Duplicates inside
            // otherTypes are kept.
            if (!types.Contains(defaultType))
                types.Insert(0, defaultType);

            // After sorting, AvailableTypes is in enum value order, so the default type is not
            // necessarily first. Read DefaultType for the default.
            types.Sort();
            AvailableTypes = types.ToArray();
        }

        /// <summary>
        ///  Device name
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Default timing type
        /// </summary>
        public TimingType DefaultType { get; }

        /// <summary>
        /// Available timing types
        /// </summary>
        public TimingType[] AvailableTypes { get; }
    }
}
