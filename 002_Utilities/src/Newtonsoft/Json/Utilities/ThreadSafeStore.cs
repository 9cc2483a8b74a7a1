/*
 * Caches one creator-made value per key while reads take no lock. Get reads the current dictionary
 * directly; on a miss AddValue calls the creator, then under the lock either returns a value
 * another thread stored first or publishes a copied dictionary with the new entry. Published
 * dictionaries are never modified.
 */
using System;
using System.Collections.Generic;

namespace Newtonsoft.Json.Utilities
{
    internal class ThreadSafeStore<TKey, TValue>
    {
        private readonly object _lock = new object();
        private Dictionary<TKey, TValue> _store;
        private readonly Func<TKey, TValue> _creator;

        public ThreadSafeStore(Func<TKey, TValue> creator)
        {
            if (creator == null)
                throw new ArgumentNullException("creator");

            _creator = creator;
        }

        public TValue Get(TKey key)
        {
            if (_store == null)
                return AddValue(key);

            TValue value;
            if (!_store.TryGetValue(key, out value))
                return AddValue(key);

            return value;
        }

        private TValue AddValue(TKey key)
        {
            // Runs outside the lock, so concurrent misses on one key can call the creator more
            // than once; only the first stored result is kept. If it throws, nothing is stored.
            TValue value = _creator(key);

            lock (_lock)
            {
                if (_store == null)
                {
                    // Filled before it is published, so lock-free readers in Get never see it change.
                    Dictionary<TKey, TValue> store = new Dictionary<TKey, TValue>();
                    store[key] = value;
                    _store = store;
                }
                else
                {
                    // double check locking
                    TValue checkValue;
                    if (_store.TryGetValue(key, out checkValue))
                        return checkValue;

                    Dictionary<TKey, TValue> newStore = new Dictionary<TKey, TValue>(_store);
                    newStore[key] = value;
                    _store = newStore;
                }

                return value;
            }
        }
    }
}
