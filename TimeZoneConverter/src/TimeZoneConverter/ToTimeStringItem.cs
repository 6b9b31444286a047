/*
 * Display-ready strings for one converted-time row, plus the flag that shows or hides the DST
 * label.
 */
namespace TimeZoneConverter
{
    public class ToTimeStringItem
    {
        public string Time { get; set; }
        public string Date { get; set; }
        public string TimeZone { get; set; }
        public string Utc { get; set; }
        public string LocaleName { get; set; }
        public bool IsDayLightSavingTime { get; set; }
    }
}
