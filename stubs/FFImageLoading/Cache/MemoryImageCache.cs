// Stand-in for the FFImageLoading memory cache (FFImageLoading, not served here): downloaded image bytes by key,
// least recently used first out once the configured size is passed.
using System.Collections.Generic;

namespace FFImageLoading.Cache
{
    /// <summary>
    /// This holds raw downloaded bytes and sizes entries by their length. FFImageLoading's memory
    /// cache keeps decoded bitmaps instead.
    /// </summary>
    internal class MemoryImageCache
    {
        private readonly object _lock = new object();
        private readonly LinkedList<KeyValuePair<string, byte[]>> _order = new LinkedList<KeyValuePair<string, byte[]>>();
        private readonly Dictionary<string, LinkedListNode<KeyValuePair<string, byte[]>>> _entries =
            new Dictionary<string, LinkedListNode<KeyValuePair<string, byte[]>>>();
        private long _size;

        public long MaxSize { get; set; }

        public bool TryGet(string key, out byte[] data)
        {
            lock (_lock)
            {
                if (_entries.TryGetValue(key, out var node))
                {
                    _order.Remove(node);
                    _order.AddFirst(node);
                    data = node.Value.Value;
                    return true;
                }
            }
            data = null;
            return false;
        }

        public void Add(string key, byte[] data)
        {
            lock (_lock)
            {
                RemoveLocked(key);
                if (MaxSize > 0 && data.Length > MaxSize)
                {
                    return;
                }
                _entries[key] = _order.AddFirst(new KeyValuePair<string, byte[]>(key, data));
                _size += data.Length;
                while (MaxSize > 0 && _size > MaxSize && _order.Last != null)
                {
                    RemoveLocked(_order.Last.Value.Key);
                }
            }
        }

        public void Clear()
        {
            lock (_lock)
            {
                _entries.Clear();
                _order.Clear();
                _size = 0;
            }
        }

        private void RemoveLocked(string key)
        {
            if (_entries.TryGetValue(key, out var node))
            {
                _order.Remove(node);
                _entries.Remove(key);
                _size -= node.Value.Value.Length;
            }
        }
    }
}
