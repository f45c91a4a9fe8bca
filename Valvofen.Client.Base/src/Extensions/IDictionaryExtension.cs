/*
 * Copies key/value pairs into a dictionary one at a time through Add.
 */
using System.Collections.Generic;

namespace Valvofen.Client.Base.Extensions
{
    public static class IDictionaryExtension
    {
        public static void AddRange<TKey, TValue>(this IDictionary<TKey, TValue> to, IEnumerable<KeyValuePair<TKey, TValue>> from)
        {
            foreach (var item in from)
            {
                // With Dictionary, a duplicate key throws ArgumentException, and the items added
                // before it stay in place.
                to.Add(item);
            }
        }
    }
}
