/*
 * Models a key built from several values that compares either as an ordered sequence or as a
 * multiset. Keys keeps the values in insertion order while DuplicateKeys counts each value's
 * occurrences. AddKey, RemoveKey and the list constructor update both together, and Equals and
 * GetHashCode read whichever one IsConsiderOrder selects.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Valvofen.Client.Base.Utils
{
	public class CompositeKey<T> : IEquatable<CompositeKey<T>>
	{
		private readonly List<T> _keys = new List<T>();
		private readonly Dictionary<T, int> _duplicateKeys = new Dictionary<T, int>();

		public bool IsConsiderOrder { get; }

		public IReadOnlyList<T> Keys => _keys;

		/// <summary>
		/// Словарь ключей и счичтчиков их повторений
		/// </summary>
		public IReadOnlyDictionary<T, int> DuplicateKeys => _duplicateKeys;

		public CompositeKey(bool isConsiderOrder = true)
		{
			IsConsiderOrder = isConsiderOrder;
		}

		public CompositeKey(IEnumerable<T> keys, bool isConsiderOrder = true)
		{
			_keys = keys.ToList();
			foreach (var key in _keys)
			{
				if (_duplicateKeys.ContainsKey(key))
				{
					_duplicateKeys[key]++;
				}
				else
				{
					_duplicateKeys.Add(key, 1);
				}
			}
			IsConsiderOrder = isConsiderOrder;
		}

		public void AddKey(T key)
		{
			_keys.Add(key);
			if (_duplicateKeys.ContainsKey(key))
			{
				_duplicateKeys[key]++;
			}
			else
			{
				_duplicateKeys.Add(key, 1);
			}
		}

		public void RemoveKey(T key)
		{
			// Remove drops only the first occurrence, so the count falls by one and the entry is
			// deleted only when its count was 1.
			if (_keys.Remove(key))
			{
				if (_duplicateKeys[key] > 1)
				{
					_duplicateKeys[key]--;
				}
				else
				{
					_duplicateKeys.Remove(key);
				}
			}
		}

		public bool Equals(CompositeKey<T> other)
		{
			if (other == null || _keys.Count != other._keys.Count)
			{
				return false;
			}

			if (IsConsiderOrder)
			{
				for (var i = 0; i < _keys.Count; i++)
				{
					if (!_keys[i].Equals(other._keys[i]))
					{
						return false;
					}
				}
			}
			else
			{
				// With equal totals, matching each of this key's counts in other is enough, since
				// an extra value in other would push its total higher. For example, [a,a,b] equals
				// [b,a,a], while [a,a,b] and [a,b,b] differ at a.
				foreach (var duplicateKey in _duplicateKeys)
				{
					if (other._duplicateKeys.ContainsKey(duplicateKey.Key) && 
						duplicateKey.Value.Equals(other._duplicateKeys[duplicateKey.Key]))
					{
						continue;
					}
					return false;
				}
			}

			return true;
		}

		public override bool Equals(object obj)
		{
			return Equals(obj as CompositeKey<T>);
		}

		public override int GetHashCode()
		{
			if (IsConsiderOrder)
			{
				return string.Join("", _keys).GetHashCode();
			}
			// Values are sorted ordinally as strings so keys equal as multisets share a hash, e.g.
			// [b,a] and [a,b] both hash the string "ab".
			return string.Join("", _keys.Select(k => k?.ToString()).OrderBy(k => k, StringComparer.Ordinal)).GetHashCode();
		}
	}
}
