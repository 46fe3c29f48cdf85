using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Holds Things in insertion order, plus an index by every base type.
/// </summary>
public class ThingList
{
	protected List<Thing> _bigList = new List<Thing>();
	private MultiMap<Type, Thing, HashSet<Thing>> _objectsByType = new MultiMap<Type, Thing, HashSet<Thing>>();

	// properties
	public List<Thing> all
	{
		get
		{
			return _bigList;
		}
	}

	public int Count
	{
		get
		{
			return _bigList.Count;
		}
	}

	// functions
	protected int _iterationIndex;


	public IEnumerable<Thing> this[Type key]
	{
		get {
			// The first type query starts deferred mode. Later Add and Remove calls only queue
			// their index changes until System_RefreshState, so returned sets do not change while
			// they are enumerated.
			if (_objectsByTypeToAdd == null)
			{
				_objectsByTypeToAdd = new List<Thing>();
				_objectsByTypeToRemove = new List<Thing>();
			}
			
			
			HashSet<Thing> result = null;
			if (_objectsByType.TryGetValue(key, out result))
			{
				return result;
			}

			if (key == typeof(Thing))
			{
				return _bigList;
			}
			return Enumerable.Empty<Thing>();
			
		}
	}



	private List<Thing> _objectsByTypeToAdd;
	private List<Thing> _objectsByTypeToRemove;

	public bool levelIsEditorList;

	public void Add(Thing obj)
	{
		if (obj != null)
		{
			_bigList.Add(obj);

			if (_objectsByTypeToAdd != null)
			{
				_objectsByTypeToAdd.Add(obj);
			}
			else
			{
				System_AddToMap(_objectsByType, obj);
			}
			
			// Editor lists skip the Added hook and run EditorInitialize instead of Initialize.
			obj.System_Do_Added(this, this._bigList.Count - 1, !levelIsEditorList);
			if (levelIsEditorList)
			{
				obj.System_Do_EditorInitialize();
			}
			else
			{
				obj.System_Do_Initialize();
			}
		}
	}

	public void Add(Thing pObject, Vec2 pPosition)
	{
		Add(pObject);
		// The position is set after Add, so the Added and Initialize hooks still see the old
		// position.
		pObject.position = pPosition;
	}

	public void Add(Thing pObject, float pX, float pY)
	{
		Add(pObject, new Vec2(pX, pY));
	}

	public void Remove(Thing obj)
	{
		if (obj != null)
		{
			// This keeps an index-based walk over the list from skipping the item that shifts into
			// the removed slot.
			if (obj.objectListIndex <= this._iterationIndex)
			{
				this._iterationIndex--;
			}
			obj.System_Do_Removed(this);

			_bigList.Remove(obj);
			
			if (_objectsByTypeToRemove != null)
			{
				// An object added in the same window only leaves the queue of additions.
				if (!_objectsByTypeToAdd.Remove(obj))
					_objectsByTypeToRemove.Add(obj);
			}
			else
			{
				System_RemoveFromMap(_objectsByType, obj);
			}
		}
	}

	private void System_AddToMap(MultiMap<Type, Thing, HashSet<Thing>> list, Thing obj)
	{
		foreach (Type type in obj.baseTypes)
		{
			if (list.Contains(type, obj))
			{
				// If the object is already indexed under a type, adding it again does nothing.
				return;
			}
			list.Add(type, obj);
		}
	}
	
	private void System_RemoveFromMap(MultiMap<Type, Thing, HashSet<Thing>> list, Thing obj)
	{
		foreach (Type type in obj.baseTypes)
		{
			list.Remove(type, obj);
		}
	}

	public void System_RefreshState()
	{
		if (_objectsByTypeToRemove != null)
		{
			// Removals are applied before additions, so an object removed and re-added in the same
			// window stays indexed.
			foreach (Thing t in _objectsByTypeToRemove)
			{
				System_RemoveFromMap(_objectsByType, t);
			}

			foreach (Thing t in _objectsByTypeToAdd)
			{
				System_AddToMap(_objectsByType, t);
			}
		}
		// Deferred mode ends here. The next type query starts it again.
		_objectsByTypeToAdd = null;
		_objectsByTypeToRemove = null;
	}

	public void Clear()
	{
		foreach (Thing obj in _bigList)
		{
			obj.System_Do_Removed(this);
		}
		_bigList.Clear();
		_objectsByType.Clear();
	}

	public bool Contains(Thing obj)
	{
		return _bigList.Contains(obj);
	}
}
