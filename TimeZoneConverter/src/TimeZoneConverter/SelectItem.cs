namespace TimeZoneConverter
{
    /// <summary>
    /// One row of the select screen: a country (KeyName) or a standard time (UtcDate), shown as ListName.
    /// </summary>
    public class SelectItem
    {
        public string KeyName { get; set; }
        public string ListName { get; set; }
        public string UtcDate { get; set; }
    }
}
