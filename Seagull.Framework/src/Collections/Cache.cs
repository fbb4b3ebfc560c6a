/*
 * A least-recently-used cache. A dictionary finds each key's node in a linked list, and the list
 * is ordered from most recently used (first) to least (last). Set and Get both move the touched
 * node to the front, and Set drops nodes from the back once the count exceeds the limit.
 */
namespace Seagull.Framework.Collections
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Threading;
	using Seagull.Framework.Threading;

	public class Cache<TKey, TValue>
	{
		public Cache(int maxItems = 100)
		{
			// A limit of 0 or below becomes 1, so the newest item is always kept.
			_maxItems = Math.Max(maxItems, 1);
		}

		public void Set(TKey key, TValue value)
		{
			using (_readWriterLock.ObtainWriteLock())
			{
				if (_table.ContainsKey(key))
				{
					var node = _table[key];
					node.Value = new KeyValuePair<TKey, TValue>(key, value);
					MoveToFirst(node);
				}
				else
				{
					var node = new LinkedListNode<KeyValuePair<TKey, TValue>>(new KeyValuePair<TKey, TValue>(key, value));
					_list.AddFirst(node);
					_table[key] = node;

					// Each new key grows the list by one, so this removes the stale tail node and
					// its table entry.
					while (_list.Count > _maxItems)
					{
						var removeNode = _list.Last;
						_list.RemoveLast();
						_table.Remove(removeNode.Value.Key);
					}
				}
			}
		}

		public object Get(TKey key)
		{
			// A read takes the write lock because a hit reorders the shared list.
			using (_readWriterLock.ObtainWriteLock())
			{
				if (_table.ContainsKey(key))
				{
					var node = _table[key];
					MoveToFirst(node);
					return node.Value.Value;
				}

				return null;
			}
		}

		private void MoveToFirst(LinkedListNode<KeyValuePair<TKey, TValue>> node)
		{
			_list.Remove(node);
			_list.AddFirst(node);
		}

		private int _maxItems;
		private Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>> _table = new Dictionary<TKey, LinkedListNode<KeyValuePair<TKey, TValue>>>();
		private LinkedList<KeyValuePair<TKey, TValue>> _list = new LinkedList<KeyValuePair<TKey, TValue>>();
		private ReaderWriterLockSlim _readWriterLock = new ReaderWriterLockSlim();
	}
}
