/*
 * Holds a local wall-clock date and time in a source zone, keeps the matching UTC instant in
 * _utcDateTime, and projects that instant into the source or target zone with NodaTime. Changing
 * the date, the time or the source zone recomputes the instant through SetUtcDate. Changing the
 * target zone does not, since it only affects output. Zone strings beginning with "UTC" are
 * rewritten to Etc/GMT ids with the sign inverted, following the POSIX convention those ids use.
 */
using System;
using NodaTime;
using Realms;
using NodaTime.TimeZones;

namespace TimeZoneConverter.Util
{

    public class TimeZoneConvert
    {
        DateTimeZone _fromZone;
        DateTimeZone _toZone;
        string _fromZoneString;
        string _toZoneString;
        DateTime _utcDateTime ;
        int _year;
        int _month;
        int _day;
        int _hour;
        int _minute;
        int _second;
        private IDateTimeZoneProvider _provider;

        /// <summary>
        /// The provider and the date fields are set before SetFromZone, because that call resolves
        /// the zone through _provider and then reads the fields in SetUtcDate.
        /// </summary>
        public TimeZoneConvert(DateTime dateTime, string fromZone, IDateTimeZoneProvider provider)
        {
            _provider = provider;
            _year = dateTime.Year;
            _month = dateTime.Month;
            _day = dateTime.Day;
            _hour = dateTime.Hour;
            _minute = dateTime.Minute;
            _second = dateTime.Second;
            SetFromZone(fromZone, fromZone);
            SetUtcDate();
        }

        /// <summary>
        /// Only later SetFromZone and SetToZone calls use the new provider; zones already resolved
        /// are kept.
        /// </summary>
        public void SetDateTimeZoneProvider(IDateTimeZoneProvider provider)
        {
            _provider = provider;

        }

        public DateTime GetDateTime()
        {
            return new DateTime(_year, _month, _day, _hour, _minute, _second);
        }

        public TimeZoneConvertInfo GetFromTime()
        {
            var infoTime = Instant.FromDateTimeUtc(_utcDateTime).InZone(_fromZone);
            var dateInfo = infoTime.ToDateTimeUnspecified();

            // The offset is given in hours, and decimal division keeps fractions. For example,
            // +05:30 is 19,800,000 ms divided by 3,600,000, which gives 5.5.
            var utcOffSet = (decimal)infoTime.Offset.Milliseconds / NodaConstants.MillisecondsPerHour;
            // This turns Etc/GMT labels back into UTC form with the sign flipped, so "Etc/GMT+5"
            // becomes "UTC-5".
            var timeZoneInfo = _fromZoneString.Replace("Etc/GMT+", "UTC-").Replace("Etc/GMT-", "UTC+");
            return new TimeZoneConvertInfo { TimeZoneInfo = timeZoneInfo, DateTimeInfo = dateInfo, UtcOffSet = utcOffSet };
        }

        public TimeZoneConvertInfo GetToTime()
        {
            var infoTime = Instant.FromDateTimeUtc(_utcDateTime).InZone(_toZone);
            var dateInfo = infoTime.ToDateTimeUnspecified();

            var utcOffSet = (decimal)infoTime.Offset.Milliseconds / NodaConstants.MillisecondsPerHour;
            var isDayLightSavingTime = infoTime.IsDaylightSavingTime();

            return new TimeZoneConvertInfo { TimeZoneInfo = _toZoneString, DateTimeInfo = dateInfo, UtcOffSet = utcOffSet, IsDayLightSavingTime = isDayLightSavingTime };
        }

        private void SetUtcDate()
        {
            var localTime = GetLocalDateTime();

            // AtStrictly throws when the local time falls in a daylight-saving gap or overlap, for
            // example 02:30 on a day when clocks jump from 02:00 to 03:00.
            var zonedTime = _fromZone.AtStrictly(localTime);

            _utcDateTime = zonedTime.ToDateTimeUtc();
        }

        public void SetDate(int year, int month, int day)
        {
            _year = year;
            _month = month;
            _day = day;
            SetUtcDate();
        }

        public void SetTime(int hour, int minute, int second)
        {
            _hour = hour;
            _minute = minute;
            _second = second;
            SetUtcDate();
        }

        private LocalDateTime GetLocalDateTime()
        {
            return new LocalDateTime(_year, _month, _day, _hour, _minute, _second);
        }

        public bool SetDateTime(DateTime dateTime)
        {
            SetDate(dateTime.Year, dateTime.Month, dateTime.Day);
            SetTime(dateTime.Hour, dateTime.Minute, dateTime.Second);
            return true;
        }

        public bool SetFromZone(string timeZone, string outputTimeZoneString)
        {
            if (timeZone.StartsWith("UTC"))
            {
                // The order of replacements matters. "UTC+09" hits "UTC+0" and becomes
                // "Etc/GMT-9", dropping the leading zero. "UTC+10" skips that step and becomes
                // "Etc/GMT-10" through "UTC+". "UTC±0" is left untouched by the earlier steps and
                // becomes "Etc/GMT".
                timeZone = timeZone.Replace("UTC-0","Etc/GMT+").Replace("UTC+0","Etc/GMT-").Replace("UTC-", "Etc/GMT+").Replace("UTC+", "Etc/GMT-").Replace("UTC±0", "Etc/GMT");
            }
            try
            {
                // An unknown id makes the provider throw. The catch returns false, leaving the
                // previous zone and label unchanged.
                _fromZone = _provider[timeZone];
            }
            catch
            {
                return false;
            }
            // The display label is stored apart from the resolved id, so a zone can be shown as
            // "UTC+9" while it resolves as "Etc/GMT-9".
            _fromZoneString = outputTimeZoneString;
            SetUtcDate();
            return true;
        }

        public bool SetToZone(string timeZone, string outputTimeZoneString)
        {
            if (timeZone.StartsWith("UTC"))
            {
                timeZone = timeZone.Replace("UTC-0","Etc/GMT+").Replace("UTC+0","Etc/GMT-").Replace("UTC-", "Etc/GMT+").Replace("UTC+", "Etc/GMT-").Replace("UTC±0", "Etc/GMT");
            }
            try
            {
                // As with the source zone, failure returns false and keeps the previous target.
                _toZone = _provider[timeZone];
            }
            catch
            {
                return false;
            }
            _toZoneString = outputTimeZoneString;
            return true;
        }
        public DateTime GetConvertedDateTime()
        {
            // This gives the same local time as GetToTime's DateTimeInfo, without the offset or
            // DST details.
            var convertedTime = Instant.FromDateTimeUtc(_utcDateTime).InZone(_toZone);
            return convertedTime.ToDateTimeUnspecified();
        }
    }

    /// <summary>
    /// Carries one projected time: the zone label, the local date and time, the UTC offset in
    /// possibly fractional hours, and a DST flag that only GetToTime sets.
    /// </summary>
    public class TimeZoneConvertInfo
    {
        public string TimeZoneInfo;
        public DateTime DateTimeInfo;
        public decimal UtcOffSet;
        public bool IsDayLightSavingTime;
    }
}
