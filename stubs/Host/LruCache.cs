// Stand-in for the host program's cache: least recently used entries go first, and every entry
// expires after the default expiration.
namespace Finkit.ManicTime.Shared;

public class LruCache<TKey, TValue>
{
    private readonly int capacity;
    private readonly TimeSpan? defaultExpiration;
    private readonly LinkedList<(TKey Key, TValue Value, DateTime Expires)> entries = new();
    private readonly object sync = new();

    public LruCache(int capacity = 1000, TimeSpan? defaultExpiration = null)
    {
        this.capacity = capacity;
        this.defaultExpiration = defaultExpiration;
    }

    public TValue this[TKey key]
    {
        set
        {
            lock (sync)
            {
                Remove(key);
                var expires = defaultExpiration == null ? DateTime.MaxValue : DateTime.UtcNow + defaultExpiration.Value;
                entries.AddFirst((key, value, expires));
                if (entries.Count > capacity)
                {
                    entries.RemoveLast();
                }
            }
        }
    }

    public TValue GetValueOrDefault(TKey key)
    {
        lock (sync)
        {
            var node = Find(key);
            if (node == null)
            {
                return default;
            }
            entries.Remove(node);
            if (node.Value.Expires <= DateTime.UtcNow)
            {
                return default;
            }
            entries.AddFirst(node);
            return node.Value.Value;
        }
    }

    private void Remove(TKey key)
    {
        var node = Find(key);
        if (node != null)
        {
            entries.Remove(node);
        }
    }

    private LinkedListNode<(TKey Key, TValue Value, DateTime Expires)> Find(TKey key)
    {
        for (var node = entries.First; node != null; node = node.Next)
        {
            if (EqualityComparer<TKey>.Default.Equals(node.Value.Key, key))
            {
                return node;
            }
        }
        return null;
    }
}
