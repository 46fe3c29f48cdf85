/*
 * Wraps a native object given at construction and exposes it read-only.
 */
using System.Xml.Serialization;

public class SoundData
{
	private object _nativeObject;
	public object nativeObject { get{ return _nativeObject; } }
	
	public SoundData(object pNativeObject)
	{
		_nativeObject = pNativeObject;
	}
}
