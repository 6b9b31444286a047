/*
 * Wraps Realm storage for two record kinds: a list of target time zones and a single source time
 * zone. Each data method opens the default Realm instance itself, so callers never hold a realm,
 * and every change runs inside a write transaction. The source zone is handled as one record:
 * SetFromTimeZone overwrites the first stored one or adds the given object, InitFromTimeZone
 * clears them all, and GetFromTimeZone reads the first.
 */
using System.Collections.Generic;
using System.Linq;
using Realms;

namespace TimeZoneConverter.Database
{
    public class SaveTimeZoneOrm
    {
        /// <summary>
        /// Created on first access and reused afterwards; the class holds no other state.
        /// </summary>
        public static SaveTimeZoneOrm Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new SaveTimeZoneOrm();
                }
                return _instance;
            }
        }

        public int GetSizeOfToTimeZoneInfos()
        {
            return Realm.GetInstance().All<ToTimeZoneInfo>().Count();
        }

        /// <summary>
        /// Copies the query results into a List, so the caller gets a fixed set of records; the
        /// items are still Realm-managed objects.
        /// </summary>
        public IEnumerable<ToTimeZoneInfo> GetToTimeZoneInfos()
        {
            var realm = Realm.GetInstance();
            var timeZoneInfos = new List<ToTimeZoneInfo>();
            foreach (var timeZoneInfo in realm.All<ToTimeZoneInfo>())
            {
                timeZoneInfos.Add(timeZoneInfo);
            }
            return timeZoneInfos;
        }

        /// <summary>
        /// Adds the object inside a write transaction, after which the realm manages it.
        /// </summary>
        public void InsertToTimeZoneInfo(ToTimeZoneInfo info)
        {
            var realm = Realm.GetInstance();
            realm.Write(() =>
            {
                realm.Add(info);
            });
        }

        public void DeleteToTimeZoneInfo(ToTimeZoneInfo info)
        {
            var realm = Realm.GetInstance();
            using (var trans = realm.BeginWrite())
            {
                realm.Remove(info);
                trans.Commit();
            }
        }

        /// <summary>
        /// Removes only the first record whose TimeZoneName equals timezone; further duplicates
        /// remain.
        /// </summary>
        public void DeleteToTimeZoneInfo(string timezone)
        {
            var realm = Realm.GetInstance();
            ToTimeZoneInfo info;
            try
            {
                info = realm.All<ToTimeZoneInfo>().First(b => b.TimeZoneName.Equals(timezone));
            }
            catch (System.InvalidOperationException)
            {
                return;
            }
            using (var trans = realm.BeginWrite())
            {
                realm.Remove(info);
                trans.Commit();
            }
        }

        public void SetFromTimeZone(FromTimeZoneInfo info)
        {
            var realm = Realm.GetInstance();
            // When a stored record exists, its fields are overwritten and info itself is never
            // added.
            var ftz = realm.All<FromTimeZoneInfo>().FirstOrDefault();
            if (ftz == null)
            {
                realm.Write(() =>
                {
                    realm.Add(info);
                });
            }
            else
            {
                using (var trans = realm.BeginWrite())
                {
                    ftz.Id = info.Id;
                    ftz.TimeZoneName = info.TimeZoneName;
                    ftz.LocaleName = info.LocaleName;
                    ftz.UtcTime = info.UtcTime;
                    trans.Commit();
                }
            }
        }

        /// <summary>
        /// Removes every stored source record, so GetFromTimeZone returns null until
        /// SetFromTimeZone runs again.
        /// </summary>
        public void InitFromTimeZone()
        {
            var realm = Realm.GetInstance();
            var info = realm.All<FromTimeZoneInfo>();
            realm.Write(() =>
            {
                foreach (var ftz in info)
                {
                    realm.Remove(ftz);
                }
            });
        }

        /// <summary>
        /// Returns null when no source time zone has been stored.
        /// </summary>
        public FromTimeZoneInfo GetFromTimeZone()
        {
            var realm = Realm.GetInstance();
            return realm.All<FromTimeZoneInfo>().FirstOrDefault();
        }

        private static SaveTimeZoneOrm _instance = null;
    }
}
