using System.Collections.Generic;

/// <summary>
/// Two-way map between an engine wrapper T and its platform object T2. T must be the deriving
/// class, or the casts below throw.
/// </summary>
public class PlatformClass<T, T2>
{
	protected static Dictionary<T2, T> _platformMap = new Dictionary<T2, T>();
	protected static Dictionary<T, T2> _platformMapReverse = new Dictionary<T, T2>();
	protected T2 _base;

	public PlatformClass(T2 pPlatformObject)
	{
		LateConstruction(pPlatformObject);
	}

	public void LateConstruction(T2 pPlatformObject)
	{
		// A null platform object is not registered. Entries are overwritten but never removed
		// here.
		if (pPlatformObject != null)
		{
			_platformMap[pPlatformObject] = (T)((object)this);
			_platformMapReverse[(T)((object)this)] = pPlatformObject;
		}
		_base = pPlatformObject;
	}

	public T2 platformObject
	{
		get
		{
			return _base;
		}
	}
}
