using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO;

namespace Common.Cache
{
    /// <summary>
    /// A map kept in a JSON file: loaded from the file when it exists and written back on every
    /// change, so entries survive a restart. Values of type object come back as untyped JSON.
    /// </summary>
    public class SerializableCache<TKey, TValue>
    {
        private readonly string _filePath;
        private readonly Dictionary<TKey, TValue> _items;
        private readonly object _sync = new object();

        public SerializableCache(string filePath)
        {
            _filePath = filePath;
            _items = File.Exists(filePath)
                ? JsonConvert.DeserializeObject<Dictionary<TKey, TValue>>(File.ReadAllText(filePath)) ?? new Dictionary<TKey, TValue>()
                : new Dictionary<TKey, TValue>();
        }

        public bool TryGetById(TKey id, out TValue value)
        {
            lock (_sync)
                return _items.TryGetValue(id, out value);
        }

        public TValue GetById(TKey id)
        {
            lock (_sync)
                return _items[id];
        }

        public void AddOrUpdate(TKey id, TValue value)
        {
            lock (_sync)
            {
                _items[id] = value;
                Save();
            }
        }

        public void Clear()
        {
            lock (_sync)
            {
                _items.Clear();
                Save();
            }
        }

        private void Save()
        {
            File.WriteAllText(_filePath, JsonConvert.SerializeObject(_items, Formatting.Indented));
        }
    }
}
