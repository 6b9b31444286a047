/*
 * Adapter for the converted-time rows: each ToTimeStringItem fills the date, time, locale, zone
 * and DST fields of one TimezoneInfo row. Callers add, replace and remove items by position. A
 * flag lets them skip NotifyDataSetChanged so they can batch several edits and refresh once.
 */
using System.Collections.Generic;
using Android.App;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace TimeZoneConverter
{
    public class ToTimeAdapter : BaseAdapter<ToTimeStringItem>
    {
        private readonly List<ToTimeStringItem> _items;
        private readonly Activity _context;

        public ToTimeAdapter(Activity context)
        {
            _context = context;
            _items = new List<ToTimeStringItem>();
        }

        /// <summary>
        /// The adapter keeps the caller's list itself, not a copy, so changes made through the
        /// adapter and by the caller affect the same items.
        /// </summary>
        public ToTimeAdapter(Activity context, List<ToTimeStringItem> items)
        {
            _context = context;
            _items = items;
        }

        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var toTimeStringItem = _items[position];
            // Rows are recycled, so every field is set again on each call, visibility included;
            // otherwise values from a previous row could remain.
            var view = convertView ?? _context.LayoutInflater.Inflate(Resource.Layout.TimezoneInfo, null);

            view.FindViewById<TextView>(Resource.Id.date).Text = toTimeStringItem.Date;

            view.FindViewById<TextView>(Resource.Id.time).Text = toTimeStringItem.Time;

            // An empty locale name hides its view entirely rather than leaving a blank line.
            view.FindViewById<TextView>(Resource.Id.localName).Visibility = string.IsNullOrEmpty(toTimeStringItem.LocaleName)? ViewStates.Gone:ViewStates.Visible;
                                                                                                                              
            view.FindViewById<TextView>(Resource.Id.localName).Text = toTimeStringItem.LocaleName;

            view.FindViewById<TextView>(Resource.Id.timeZone).Text = toTimeStringItem.TimeZone;

            // The DST label appears only when the item is flagged as daylight saving time;
            // otherwise the text is cleared.
            view.FindViewById<TextView>(Resource.Id.isDayLight).Text =
            toTimeStringItem.IsDayLightSavingTime ? _context.Resources.GetString(Resource.String.dstText) : string.Empty;

            return view;
        }

        public ToTimeStringItem GetToTimeItem(int position)
        {
            return _items[position];
        }

        public void AddToTimeItem(ToTimeStringItem item, bool notifyDataSetChange = true)
        {
            _items.Add(item);
            if (notifyDataSetChange)
                NotifyDataSetChanged();
        }

        public ToTimeStringItem GetTimezoneStr(int position)
        {
            return _items[position];
        }

        public void DeleteToTimeItem(int position, bool notifyDataSetChange = true)
        {
            // A position at or past the end is ignored instead of throwing.
            if (position >= _items.Count) return;
            _items.RemoveAt(position);
            if (notifyDataSetChange)
                NotifyDataSetChanged();
        }

        public void UpdateTimeZone(ToTimeStringItem item, int position, bool notifyDataSetChange = true)
        {
            // The List indexer throws ArgumentOutOfRangeException when position is outside the
            // list.
            _items[position] = item;
            if (notifyDataSetChange)
                NotifyDataSetChanged();
        }

        public override int Count => _items.Count;

        public override ToTimeStringItem this[int position] => _items[position];
    }
}
