/*
 * Realm-persisted record of a target time zone: its name, locale label and UTC time, all stored as
 * strings.
 */
using Realms;

namespace TimeZoneConverter.Database
{
    public class ToTimeZoneInfo : RealmObject
    {
        public int Id { get; set; }
        public string TimeZoneName { get; set; }
        public string LocaleName { get; set; }
        public string UtcTime { get; set; }
    }
}
