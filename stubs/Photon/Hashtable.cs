// Stand-in for Photon's ExitGames.Client.Photon.Hashtable and PUN's global Extensions (Merge): plain dictionaries.
using System.Collections;
using System.Collections.Generic;

namespace ExitGames.Client.Photon
{
    // Photon's Hashtable: a dictionary whose indexer returns null for a missing key.
    public class Hashtable : Dictionary<object, object>
    {
        public new object this[object key]
        {
            get
            {
                object value;
                TryGetValue(key, out value);
                return value;
            }
            set { base[key] = value; }
        }
    }
}

public static class Extensions
{
    // Copies every entry of addHash into target (replacing existing keys).
    public static void Merge(this IDictionary target, IDictionary addHash)
    {
        if (addHash == null || target.Equals(addHash))
        {
            return;
        }
        foreach (object key in addHash.Keys)
        {
            target[key] = addHash[key];
        }
    }

    // Custom properties as Photon keeps them: only string keys count, and a null value removes the key.
    internal static void MergeStringKeys(this IDictionary target, IDictionary addHash)
    {
        if (addHash == null || target.Equals(addHash))
        {
            return;
        }
        foreach (object key in addHash.Keys)
        {
            if (!(key is string))
            {
                continue;
            }
            if (addHash[key] == null)
            {
                target.Remove(key);
            }
            else
            {
                target[key] = addHash[key];
            }
        }
    }
}
