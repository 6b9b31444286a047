/*
 * Keeps one shared TimeZoneConvert holding the from zone and its date and time, and renders the
 * from fields and a list of converted to-zone rows from it. OnCreate restores the from zone and
 * the rows from the SaveTimeZoneOrm store. Every picker or selection result writes to the store
 * first and then redraws through UpdateTimes or GetToTimeItem. GetToTimeItem points the shared
 * converter's to zone at one row before reading it, so each row is computed against the zone just
 * set. Choices come back from SelectTimeZoneActivity, and its result extras decide whether a to
 * row is added or the from zone is replaced.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Support.V7.App;
using Android.Widget;
using NodaTime;
using TimeZoneConverter.Database;
using TimeZoneConverter.Util;

namespace TimeZoneConverter
{
    /// <summary>
    /// Shows the from zone with its date and time, and one converted row per stored to zone.
    /// </summary>
    [Activity(Label = "Time Zone Converter", MainLauncher = true)]
    public class MainActivity : AppCompatActivity
    {
        /// <summary>
        /// The single converter shared by every handler; rows are produced by pointing its to zone
        /// at each row in turn.
        /// </summary>
        private TimeZoneConvert _timeZoneConvert;
        private ToTimeAdapter _adapter;
        private TextView _fromZone;
        private TextView _fromDate;
        private TextView _fromTime;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.Main);

            _fromZone = FindViewById<TextView>(Resource.Id.FromZone);
            _fromDate = FindViewById<TextView>(Resource.Id.FromDate);
            _fromTime = FindViewById<TextView>(Resource.Id.FromTime);
            _fromZone.Click += (sender, args) => StartSelectTimeZone(SelectTimeZoneActivity.RequestFromZone);
            _fromDate.Click += (sender, args) =>
            {
                var date = _timeZoneConvert.GetDateTime();
                // Android's DatePickerDialog takes a zero-based month, so July (7) is passed as 6,
                // while the event's Date is a DateTime with a normal month and goes to SetDate as
                // is.
                new DatePickerDialog(this, (o, e) =>
                {
                    _timeZoneConvert.SetDate(e.Date.Year, e.Date.Month, e.Date.Day);
                    UpdateTimes();
                }, date.Year, date.Month - 1, date.Day).Show();
            };
            _fromTime.Click += (sender, args) =>
            {
                var time = _timeZoneConvert.GetDateTime();
                new TimePickerDialog(this, (o, e) =>
                {
                    // Seconds are reset to zero because the dialog picks only hour and minute; the
                    // true argument below asks for a 24-hour clock.
                    _timeZoneConvert.SetTime(e.HourOfDay, e.Minute, 0);
                    UpdateTimes();
                }, time.Hour, time.Minute, true).Show();
            };
            FindViewById<Button>(Resource.Id.AddButton).Click += (sender, args) => StartSelectTimeZone(SelectTimeZoneActivity.RequestToZone);

            var listView = FindViewById<ListView>(Resource.Id.ToTimeList);
            _adapter = new ToTimeAdapter(this);
            listView.Adapter = _adapter;
            listView.ItemLongClick += (sender, args) =>
            {
                // The store is trimmed by zone name and the adapter by position; the store removes
                // only the first row with that name, so with duplicate names each side drops one
                // row.
                SaveTimeZoneOrm.Instance.DeleteToTimeZoneInfo(_adapter[args.Position].TimeZone);
                _adapter.DeleteToTimeItem(args.Position);
            };

            var from = SaveTimeZoneOrm.Instance.GetFromTimeZone();
            // With nothing stored, the device's tzdb id, for example Asia/Tokyo, becomes the key
            // and no from name is set, so the converter keeps what its constructor built.
            var fromKey = from == null ? DateTimeZoneProviders.Tzdb.GetSystemDefault().Id : GetZoneKey(from.UtcTime, from.TimeZoneName);
            _timeZoneConvert = new TimeZoneConvert(DateTime.Now, fromKey, DateTimeZoneProviders.Tzdb);
            if (from != null)
                _timeZoneConvert.SetFromZone(fromKey, from.TimeZoneName);
            UpdateTimes();
            // Each stored row is converted against the from time just set, in the order the store
            // returns them.
            foreach (var to in SaveTimeZoneOrm.Instance.GetToTimeZoneInfos())
                _adapter.AddToTimeItem(GetToTimeItem(GetZoneKey(to.UtcTime, to.TimeZoneName), to.TimeZoneName, to.LocaleName));

            // First run: ask for the user's own zone.
            if (from == null)
                StartSelectTimeZone(SelectTimeZoneActivity.RequestSetFromZone);
        }

        protected override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // A cancelled or backed-out selection leaves the store and the screen untouched.
            if (resultCode != Result.Ok)
                return;

            // A standard time comes back as a display name plus a UTC_DATE offset key, such as
            // UTC+09:00 with UTC+09; a country zone comes back as a tzdb id such as Asia/Tokyo
            // with no offset, and GetZoneKey picks between them.
            var isStandardTime = data.GetBooleanExtra("IS_STANDARD_TIME", false);
            var name = data.GetStringExtra(isStandardTime ? "SELECTED_NAME" : "SELECTED_TIME_ZONE");
            var utcTime = isStandardTime ? data.GetStringExtra("UTC_DATE") : null;
            var localeName = data.GetStringExtra("LOCALE_NAME");

            // The branch follows the REQUESTED_CODE extra rather than requestCode; any other code,
            // including the first-run request, replaces the from zone.
            if (data.GetIntExtra("REQUESTED_CODE", 0) == SelectTimeZoneActivity.RequestToZone)
            {
                // The new row's Id is the row count taken before this insert.
                SaveTimeZoneOrm.Instance.InsertToTimeZoneInfo(new ToTimeZoneInfo
                {
                    Id = SaveTimeZoneOrm.Instance.GetSizeOfToTimeZoneInfos(),
                    TimeZoneName = name,
                    LocaleName = localeName,
                    UtcTime = utcTime
                });
                _adapter.AddToTimeItem(GetToTimeItem(GetZoneKey(utcTime, name), name, localeName));
                return;
            }

            // Saving the from zone first lets UpdateTimes read its locale name back from the
            // store.
            SaveTimeZoneOrm.Instance.SetFromTimeZone(new FromTimeZoneInfo { TimeZoneName = name, LocaleName = localeName, UtcTime = utcTime });
            _timeZoneConvert.SetFromZone(GetZoneKey(utcTime, name), name);
            UpdateTimes();
        }

        private void StartSelectTimeZone(int requestCode)
        {
            var intent = new Intent(this, typeof(SelectTimeZoneActivity));
            intent.PutExtra("REQUEST", requestCode);
            StartActivityForResult(intent, requestCode);
        }

        /// <summary>
        /// A standard time is keyed by its UTC offset, a country's zone by its zone id.
        /// </summary>
        private static string GetZoneKey(string utcTime, string timeZoneName)
        {
            // An empty utcTime counts as absent, so only a non-empty offset takes the place of the
            // name.
            return string.IsNullOrEmpty(utcTime) ? timeZoneName : utcTime;
        }

        private ToTimeStringItem GetToTimeItem(string zoneKey, string timeZoneName, string localeName)
        {
            // SetToZone changes the shared converter, so it must run before GetToTime, and the
            // converter is left pointing at this row afterwards.
            _timeZoneConvert.SetToZone(zoneKey, timeZoneName);
            var toTime = _timeZoneConvert.GetToTime();
            return new ToTimeStringItem
            {
                Time = toTime.DateTimeInfo.ToString("HH:mm"),
                Date = toTime.DateTimeInfo.ToString("yyyy/MM/dd"),
                TimeZone = timeZoneName,
                Utc = zoneKey,
                LocaleName = localeName,
                IsDayLightSavingTime = toTime.IsDayLightSavingTime
            };
        }

        /// <summary>
        /// Shows the from time and recomputes every row from it.
        /// </summary>
        private void UpdateTimes()
        {
            var fromTime = _timeZoneConvert.GetFromTime();
            var localeName = SaveTimeZoneOrm.Instance.GetFromTimeZone()?.LocaleName;
            // The format has positive, negative and zero sections: 9 shows as +9, -5.5 as -5.5 and
            // 0 as ±0, giving for example UTC+09:00 (UTC+9); Trim drops the trailing space when no
            // locale name is stored.
            _fromZone.Text = $"{fromTime.TimeZoneInfo} (UTC{fromTime.UtcOffSet:+0.##;-0.##;±0}) {localeName}".Trim();
            _fromDate.Text = fromTime.DateTimeInfo.ToString("yyyy/MM/dd");
            _fromTime.Text = fromTime.DateTimeInfo.ToString("HH:mm");

            for (var i = 0; i < _adapter.Count; i++)
            {
                var item = _adapter[i];
                // Each row is rebuilt from its own key, name and locale against the current from
                // time, and the list is notified once, after the loop.
                _adapter.UpdateTimeZone(GetToTimeItem(item.Utc, item.TimeZone, item.LocaleName), i, false);
            }
            _adapter.NotifyDataSetChanged();
        }
    }
}
