/*
 * Parses parameter strings such as hero:scale(2,3),p(1) into values looked up by keyword. At
 * engine start Params.System_Initialize creates every concrete IParamInfo subclass and registers
 * it under each of its keywords, logging a keyword already taken and keeping the first owner.
 * Params.Parse splits the text after the colon into keyword(arguments) pieces, hands each to its
 * registered parser and stores the result under all of that parser's keywords, so p(1) can be read
 * as both p and position.
 */
using System;
using System.Collections.Generic;

public abstract class IParamInfo
{
	/// <summary>
	/// Shared across instances, so each new parser takes the next paramID.
	/// </summary>
	static int kParamValue;
	public readonly int paramID;
	public HashSet<String> keywords;

	protected abstract Object Parse(String[] pParameters);

	public IParamInfo()
	{
		paramID = kParamValue++;
	}

	/// <summary>
	/// Takes everything after the first '('; the caller's split on ')' has already removed the
	/// closing bracket, so "scale(2, 3" gives ["2", " 3"] and "p(" gives no arguments.
	/// </summary>
	public Object Parse(ref String pString)
	{
		var lStart = pString.IndexOf('(');
		var lStringList = pString.Substring(pString.IndexOf('(') + 1, pString.Length - (lStart + 1)).Split(',');
		if (lStringList[0] == "")
		{
			lStringList = new String[0];
		}
		return Parse(lStringList);
	}

	public class Vec2Parser : IParamInfo
	{
		/// <summary>
		/// Two or more arguments set x and y, extra ones are ignored; one sets both, so p(5) yields
		/// (5, 5); none throws, and Params.Parse logs the error.
		/// </summary>
		protected override Object Parse(String[] pParameters)
		{
			if (pParameters.Length > 1)
			{
				return new Vec2() { x = Convert.ToSingle(pParameters[0].Trim()), y = Convert.ToSingle(pParameters[1].Trim()) };
			}
			else
			{
				var f = Convert.ToSingle(pParameters[0].Trim());
				return new Vec2(f, f);
			}
		}
	}
	public class Scale : Vec2Parser
	{
		public Scale()
		{
			keywords = new HashSet<String>() { "s", "scale" };
		}
	}
	public class Scale2 : Vec2Parser
	{
		public Scale2()
		{
			keywords = new HashSet<String>() { "s", "scale" };
		}
	}
	public class Position : Vec2Parser
	{
		public Position()
		{
			keywords = new HashSet<String>() { "p", "position" };
		}
	}
}

public class Params : IEngineSystem
{
	static Dictionary<String, IParamInfo> _parameterMap = new Dictionary<string, IParamInfo>();
	static Dictionary<String, Params> _parsedParameters = new Dictionary<string, Params>();

	private Dictionary<String, Object> _parameters = new Dictionary<string, Object>();

	// Pre-validate for overlapping keywords
	// CODEHOOK: This is a codehook and is called when the Engine is initialized.
	public static void System_Initialize()
	{
		var lSubclasses = Code.GetSubclasses(typeof(IParamInfo));
		foreach (var lSubclass in lSubclasses)
		{
			if (!lSubclass.IsAbstract)
			{
				var lParamInfo = Code.CreateObject(lSubclass) as IParamInfo;
				if (lParamInfo != null && lParamInfo.keywords != null)
				{
					foreach (var lKeyword in lParamInfo.keywords)
					{
						IParamInfo lValue = null;

						if (_parameterMap.TryGetValue(lKeyword, out lValue))
						{
							Console.Log("IParamInfo " + lParamInfo.GetType().Name + "'s parameter keyword \"" + lKeyword + "\" conflicts with " + lValue.GetType().Name, ConsoleSection.Error);
						}
						else
						{
							_parameterMap[lKeyword] = lParamInfo;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Leaves value unchanged when the key is missing; a stored value of another type makes the
	/// cast throw.
	/// </summary>
	public void TryGetParameter<T>(String pParameter, ref T value)
	{
		Object parameter = null;
		if (_parameters.TryGetValue(pParameter, out parameter))
		{
			value = (T)parameter;
		}
	}

	/// <summary>
	/// A null default yields default(T).
	/// </summary>
	public T GetParameter<T>(String pParameter, Object pDefault = null)
	{
		Object parameter = null;
		if (_parameters.TryGetValue(pParameter, out parameter))
		{
			return (T)parameter;
		}
		if (pDefault != null)
		{
			return (T)pDefault;
		}
		return default(T);
	}

	public Vec2 Scale
	{
		get { return GetParameter<Vec2>("scale", Vec2.One); }
	}

	public Vec2 Position
	{
		get { return GetParameter<Vec2>("position", Vec2.Zero); }
	}

	/// <summary>
	/// Example: "hero:scale(2,3),p(1)" splits on ')' into "scale(2,3", ",p(1" and an empty piece;
	/// the leading comma is stripped and "scale" and "p" pick the parsers. A string without a colon
	/// returns an empty Params.
	/// </summary>
	public static Params Parse(String s)
	{
		Params lReturn = null;
		if (_parsedParameters.TryGetValue(s, out lReturn))
		{
			return lReturn;
		}

		var lParts = s.Split(':');
		var lFixed = s;
		var lValue = lParts.Length > 1 ? lParts[0] : null;
		var lParamList = new Params();

		try
		{
			if (lParts.Length > 1)
			{
				s = lParts[0];
				// Splitting on ')' leaves a trailing empty piece, which is passed over.
				var lProperties = lParts[1].Split(')');
				foreach (var lParameter in lProperties)
				{
					var lACopyOfThisParameter = lParameter;
					if (lACopyOfThisParameter.Trim() == "")
						continue;

					if (lACopyOfThisParameter.StartsWith(","))
					{
						lACopyOfThisParameter = lACopyOfThisParameter.Substring(1, lACopyOfThisParameter.Length - 1);
					}

					lACopyOfThisParameter = lACopyOfThisParameter.Trim();
					String lType = lACopyOfThisParameter.Substring(0, lACopyOfThisParameter.IndexOf('(')).Trim();

					// Unregistered keywords are skipped; an exception ends parsing but keeps the
					// values already stored.
					IParamInfo lParamInfo = null;
					_parameterMap.TryGetValue(lType, out lParamInfo);
					if (lParamInfo != null)
					{
						var lParsedObject = lParamInfo.Parse(ref lACopyOfThisParameter);
						foreach (var lKeyword in lParamInfo.keywords)
						{
							lParamList._parameters[lKeyword] = lParsedObject;
						}
					}
				}
			}
		}
		catch (Exception e)
		{
			Console.Log("String formatting error with Params string! (" + lFixed + ")", ConsoleSection.Error);
		}

		return lParamList;
	}
}
