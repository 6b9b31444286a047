/*
 * List adapter that shows the ListName of each SelectItem as one row of the SelectCountryList
 * layout. It wraps the caller's list directly, so rows reflect that list's contents at the time
 * each row is drawn.
 */
using System.Collections.Generic;
using Android.App;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace TimeZoneConverter
{
    public class SelectCountryAdapter : BaseAdapter<SelectItem>
    {
        private readonly List<SelectItem> _infos;
        private readonly Activity _context;

        public SelectCountryAdapter(Activity context, List<SelectItem> infos)
        {
            _context = context;
            _infos = infos;
        }

        public override long GetItemId(int position)
        {
            // An item's id is its position, so ids carry no meaning once the list is replaced.
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused as is, and only its text is overwritten.
            View view = convertView ?? _context.LayoutInflater.Inflate(Resource.Layout.SelectCountryList, null);

            view.FindViewById<TextView>(Resource.Id.TxvCountryName).Text = _infos[position].ListName;

            return view;
        }

        public override int Count => _infos.Count;

        public override SelectItem this[int position] => _infos[position];
    }
}
