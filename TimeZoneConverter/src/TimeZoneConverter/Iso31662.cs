using System.Linq;
using NodaTime.TimeZones;

namespace TimeZoneConverter
{
    /// <summary>
    /// One "CODE\tkey" entry per country of the TZDB zone locations; the key is the keyName of CountrycodeXml.
    /// </summary>
    public static class Iso31662
    {
        public static readonly string[] Infos = TzdbDateTimeZoneSource.Default.ZoneLocations
            .Select(location => location.CountryCode + "\t" + location.CountryName).Distinct().ToArray();
    }
}
