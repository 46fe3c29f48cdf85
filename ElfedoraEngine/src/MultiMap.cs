/*
 * Maps each key to a collection of elements, using List unless another collection type is given. A
 * key's collection is created on its first add, and Remove of an element drops the key once its
 * collection empties. Enumeration yields either the stored collection type or ICollection views of
 * it.
 */
using System;
using System.Collections.Generic;

public class MultiMap<TKey, TElement> : MultiMap<TKey, TElement, List<TElement>>
{
}
public class MultiMap<TKey, TElement, TList> : IEnumerable<KeyValuePair<TKey, ICollection<TElement>>> where TList : ICollection<TElement>, new()
{
	private Dictionary<TKey, TList> _map = new Dictionary<TKey, TList>();

	#region Properties
	public int Count
	{
		get { return _map.Count; }
	}
	/// <summary>
	/// Walks every key and sums the sizes of their collections.
	/// </summary>
	public int CountValues
	{
		get
		{
			var lValue = 0;
			foreach(var keyvalue in _map)
			{
				lValue += keyvalue.Value.Count;
			}
			return lValue;
		}
	}

	#endregion

	#region Public methods

	public void Add( TKey key, TElement element )
	{
		TList list;
		if( !_map.TryGetValue( key, out list ) )
		{
			_map.Add( key, list = new TList() );
		}
		list.Add( element );
	}

	/// <summary>
	/// TList must implement IList; otherwise the cast yields null and the call throws.
	/// </summary>
	public void Insert (TKey key, int index, TElement value)
	{
		TList list;
		if (!_map.TryGetValue(key, out list))
		{
			_map.Add(key, list = new TList());
		}
		(list as IList<TElement>).Insert(index, value);
	}

	public void AddRange( TKey key, ICollection<TElement> value )
	{
		TList list;
		if( !_map.TryGetValue( key, out list ) )
		{
			// First tries a TList constructor that takes the collection, such as List's; if that
			// throws, a new empty TList is filled one element at a time.
			try
			{
				_map.Add( key, (TList)Activator.CreateInstance( typeof( TList ), value ) );
			}
			catch
			{
				_map.Add( key, list = new TList() );
				foreach( TElement item in value )
				{
					list.Add( item );
				}
			}
		}
		else
		{
			foreach( TElement item in value )
			{
				list.Add( item );
			}
		}
	}

	public bool Remove( TKey key, TElement element )
	{
		TList list;
		if( !_map.TryGetValue( key, out list ) )
		{
			return false;
		}

		bool lReturn = list.Remove( element );

		// The key goes with its last element, so ContainsKey turns false; AddRange with an empty
		// collection can still leave an empty list.
		if( list.Count == 0 )
		{
			_map.Remove( key );
		}

		return lReturn;
	}

	public void Remove( TKey key )
	{
		_map.Remove( key );
	}

	/// <summary>
	/// Throws for a missing key; TryGetValue does not.
	/// </summary>
	public TList this[TKey key]
	{
		get
		{
			return _map[key];
		}
	}

	public bool Contains (TKey key, TElement value)
	{
		TList lCollection;
		return (_map.TryGetValue(key, out lCollection) && lCollection.Contains(value));
	}

	public bool ContainsKey( TKey key )
	{
		return _map.ContainsKey( key );
	}

	public bool TryGetValue( TKey key, out TList list )
	{
		return _map.TryGetValue( key, out list );
	}

	public void Clear()
	{
		_map.Clear();
	}

	public IEnumerable<TKey> Keys
	{
		get { return _map.Keys; }
	}
	public IEnumerable<TList> Values
	{
		get { return _map.Values; }
	}
	#endregion

	#region IEnumerable<KeyValuePair<TKey, ICollection<TElement>>> Members

	public IEnumerator<KeyValuePair<TKey, TList>> GetEnumerator()
	{
		return _map.GetEnumerator();
	}

	#endregion

	#region IEnumerable Members

	System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	#endregion

	#region IEnumerable<KeyValuePair<TKey,ICollection<TElement>>> Members

	IEnumerator<KeyValuePair<TKey, ICollection<TElement>>> IEnumerable<KeyValuePair<TKey, ICollection<TElement>>>.GetEnumerator()
	{
		foreach (var lPair in _map)
		{
			yield return new KeyValuePair<TKey, ICollection<TElement>>(lPair.Key, lPair.Value);
		}
	}

	#endregion
}
