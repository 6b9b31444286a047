// Stands in for the Realm database (Realms): a small working store of the app's objects, shared by
// every instance and kept as JSON in default.realm in the program's folder. Not the real library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace Realms
{
    public class RealmObject
    {
    }

    public class Realm
    {
        private static readonly string StorePath = Path.Combine(AppContext.BaseDirectory, "default.realm");
        private static List<RealmObject> _objects;

        public static Realm GetInstance()
        {
            if (_objects == null)
            {
                _objects = new List<RealmObject>();
                var stored = File.Exists(StorePath)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement[]>>(File.ReadAllText(StorePath))
                    : new Dictionary<string, JsonElement[]>();
                foreach (var type in Schema.RealmSchema.DefaultTypes.Where(t => stored.ContainsKey(t.FullName)))
                    _objects.AddRange(stored[type.FullName].Select(o => (RealmObject)o.Deserialize(type)));
            }
            return new Realm();
        }

        // A copy, so that objects may be removed while it is enumerated; the objects are the stored ones.
        public IQueryable<T> All<T>() where T : RealmObject => _objects.OfType<T>().ToList().AsQueryable();

        public void Add(RealmObject obj) => _objects.Add(obj);

        public void Remove(RealmObject obj) => _objects.Remove(obj);

        public void Write(Action action)
        {
            action();
            Save();
        }

        public Transaction BeginWrite() => new Transaction();

        internal static void Save() => File.WriteAllText(StorePath, JsonSerializer.Serialize(
            _objects.GroupBy(o => o.GetType().FullName).ToDictionary(g => g.Key, g => g.ToArray<object>())));
    }

    public class Transaction : IDisposable
    {
        public void Commit() => Realm.Save();

        public void Dispose()
        {
        }
    }
}

namespace Realms.Schema
{
    public static class RealmSchema
    {
        internal static readonly List<Type> DefaultTypes = new List<Type>();

        public static void AddDefaultTypes(IEnumerable<Type> types) => DefaultTypes.AddRange(types);
    }
}
