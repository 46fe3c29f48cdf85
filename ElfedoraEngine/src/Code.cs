/*
 * Scans the engine's object types by reflection and uses the resulting tables to create objects,
 * dispatch replaceable calls and convert types to and from short strings.
 * System_InitializeReflection must run first: it fills the base-type cache, the shader set, the
 * per-type constructor factories and the map from each implementable method to a same-named
 * non-public method of a subclass. CallImplementation reads that map, CreateObject and
 * GetTypeInstance read the factories, and GetBaseTypes reads the cache. GetSubclasses scans
 * Platform_Code's assembly list once per parent type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;

public static class Code
{
	private static Dictionary<Type, List<Type>> _allThingBaseTypes;
	/// <summary>
	/// Per type, a factory that calls one public constructor with default argument values.
	/// </summary>
	private static Dictionary<Type, Func<Object>> _constructorParameterExpressions = new Dictionary<Type, Func<Object>>();
	private static HashSet<String> _implementableMethodNames = new HashSet<String>();
	private static Dictionary<Type, List<MethodInfo>> _implementableMethods = new Dictionary<Type, List<MethodInfo>>();
	private static Dictionary<Type, Dictionary<MethodInfo, MethodInfo>> _implementedMethods = new Dictionary<Type, Dictionary<MethodInfo, MethodInfo>>();
	private static HashSet<Type> _typesWithShaders = new HashSet<Type>();

	/// <summary>
	/// The delegate must be bound to an instance, because the target's runtime type selects the
	/// replacement; returns true whenever the invoked method does not throw.
	/// </summary>
	public static Boolean CallImplementation(Action pAction, params Object[] pParameters) // Calls an implementable method
	{
		Type lTarget = pAction.Target.GetType();
		MethodInfo lMethod = null;
		Dictionary<MethodInfo, MethodInfo> lMethodInheritanceMap = null;
		
		// Falls back to the delegate's own method when the type has no map, or no entry for this
		// method.
		if (!_implementedMethods.TryGetValue(lTarget, out lMethodInheritanceMap)
				|| !lMethodInheritanceMap.TryGetValue(pAction.Method, out lMethod))
		{
			lMethod = pAction.Method;
		}

		try
		{
			lMethod.Invoke(pAction.Target, pParameters);
		}
		catch (System.Reflection.TargetInvocationException e)
		{
			if (e.InnerException == null)
			{
				throw; // rethrow as if we hadn't caught anything.
			}

			// rethrow the original exception, preserving the origin stack trace.
			Exception original = e.InnerException;
			// With throwOnBindFailure false, a runtime lacking this method yields null, and the
			// exception is thrown without the stack-preserving step.
			var prepForRemoting = Delegate.CreateDelegate(typeof(ThreadStart), original, "InternalPreserveStackTrace", false, false) as ThreadStart;
			if (prepForRemoting != null)
				prepForRemoting();
			throw original;
		}

		return true;
	}

	private static String _gameAssemblyMacro = "@game@";
	private static String _engineAssemblyMacro = "@engine@";
	private static String _multiplatAssemblyMacro = "@multiplat@";

	internal static void System_Initialize()
	{
	}
	internal static void System_InitializeReflection()
	{
		// Created before the loop because GetBaseTypes, called inside it with stopAt Thing, reads
		// this dictionary.
		_allThingBaseTypes = new Dictionary<Type, List<Type>>();

		// CODEHOOK: Initialize.

		// GET INHERITANCE-RELATED STUFF
		var allThings = GetSubclasses(typeof(IEngineObject)).ToList();

		var lMethodBindingflags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		foreach (var type in allThings)
		{
			// GET ALL METHODS
			var methods = type.GetMethods(lMethodBindingflags);

			// ALL THINGS
			if (typeof(Thing).IsAssignableFrom(type))
			{
				// GET INHERITED TYPES
				_allThingBaseTypes[type] = Code.GetBaseTypes(type, typeof(Thing));

				// GET PIXELSHADERS
				if (methods.Where(x => x.Name == "PixelShader").Count() > 0)
				{
					// Any method named PixelShader, whatever its signature, marks the type.
					_typesWithShaders.Add(type);
				}
			}

			// MAP IMPLEMENTABLES
			var implementables = methods.Where(x => x.GetCustomAttributes(typeof(ImplementableFunction), false).Count() > 0);
			if (implementables.Count() > 0)
			{
				var lImplementablesList = implementables.ToList();
				_implementableMethods[type] = lImplementablesList;

				foreach (var implementable in lImplementablesList)
				{
					// Only names are kept, so the second pass matches methods by name alone,
					// ignoring parameters.
					_implementableMethodNames.Add(implementable.Name);
				}					
			}

			// GET CTORS
			var constructors = type.GetConstructors();
			// With several public constructors, the factory built last replaces the earlier ones;
			// a type with no public constructor gets none, and CreateObject then returns null.
			foreach (var constructor in constructors)
			{
				var parameters = constructor.GetParameters();

				if (parameters.Length == 0)
				{
					_constructorParameterExpressions[type] = () => constructor.Invoke(null);
				}
				else
				{
					var expressions = new System.Linq.Expressions.Expression[parameters.Length];
					int index = 0;
					var vals = new Object[parameters.Length];
					foreach (var parameter in parameters)
					{
						var parameterType = parameter.ParameterType;
						// DefaultValue is DBNull when there is no default, so ctor(int n, string s
						// = "a") is called with (0, "a").
						vals[index] = ((parameter.DefaultValue != null) && (parameter.DefaultValue.GetType() != typeof(System.DBNull))) ? parameter.DefaultValue : GetDefaultValue(parameterType);

						++index;
					}

					// Every call of this factory reuses the same argument array.
					_constructorParameterExpressions[type] = () => constructor.Invoke(vals);
				}
			}
		}

		// Runs after all implementable names are known and looks only at non-public instance
		// methods.
		lMethodBindingflags = BindingFlags.NonPublic | BindingFlags.Instance;

		// CHECK ALL METHODS FOR POTENTIAL IMPLEMENTABLES
		foreach (var type in allThings)
		{
			var implementedMethods = type.GetMethods(lMethodBindingflags).Where(x => _implementableMethodNames.Contains(x.Name));
			if (implementedMethods.Count() > 0)
			{
				Dictionary<MethodInfo, MethodInfo> lMethodDictionary = null;
				if (!_implementedMethods.TryGetValue(type, out lMethodDictionary))
				{
					_implementedMethods[type] = lMethodDictionary = new Dictionary<MethodInfo, MethodInfo>();
				}

				foreach (var method in implementedMethods)
				{
					foreach (var keyValue in _implementableMethods)
					{
						// Example: if Base marks Foo and Derived declares a non-public Foo,
						// Derived's map sends Base.Foo to Derived.Foo; same-named overloads
						// overwrite one another.
						if (keyValue.Key.IsAssignableFrom(type))
						{
							foreach (var original in keyValue.Value)
							{
								if (original.Name == method.Name)
								{
									lMethodDictionary[original] = method;
								}
							}
						}
					}
				}

			}
		}
	}

	internal static Object System_ShaderGetNativeObject(Type t)
	{
		// Thing types without PixelShader give null; any other type loads the asset named after
		// it, e.g. Player_shadercode.
		if (typeof(Thing).IsAssignableFrom(t) && !_typesWithShaders.Contains(t))
		{
			return null;
		}

		return Assets.Load<Shader>(t.Name + "_shadercode").platformObject.nativeObject;
	}

	internal static void System_CompileShaders()
	{
		foreach (var type in Code.GetSubclasses(typeof(Shader)).ToList())
		{
		}
	}

	public static List<ClassMember> GetMembers<T>()
	{
		return Platform_Code.GetMembers<T>();
	}
	public static List<ClassMember> GetMembers(Type t)
	{
		return Platform_Code.GetMembers(t);
	}
	public static ClassMember GetMember<T>(String name)
	{
		return Platform_Code.GetMember<T>(name);
	}
	public static ClassMember GetMember(Type t, String name)
	{
		return Platform_Code.GetMember(t, name);
	}
	private static Object GetDefaultValue(Type t)
	{
		if (t.IsValueType)
		{
			return Activator.CreateInstance(t);
		}
		return null;
	}

	public static Type TypeFromString(String typeName)
	{
		if (typeName == null)
		{
			return null;
		}

		// Macros
		if (typeName.StartsWith("@"))
		{
			// A macro becomes the assembly's display name, so @game@Player becomes "Player, " plus
			// name, version, culture and key, trimmed below to type and assembly.
			if (typeName.StartsWith(_gameAssemblyMacro))
			{
				typeName = typeName.Substring(_gameAssemblyMacro.Length) + ", " + Platform_Code.gameAssembly.GetName();
			}
			else if (typeName.StartsWith(_engineAssemblyMacro))
			{
				typeName = typeName.Substring(_engineAssemblyMacro.Length) + ", " + Platform_Code.engineAssembly.GetName();
			}
			else if (typeName.StartsWith(_multiplatAssemblyMacro))
			{
				typeName = typeName.Substring(_multiplatAssemblyMacro.Length) + ", " + Platform_Code.multiplatAssembly.GetName();
			}
			else // try to find it
			{
				// An unknown @ prefix drops only the @ and returns the first type any assembly
				// resolves; otherwise the unchanged name continues below.
				foreach (var assembly in Platform_Code.beltenexAssemblies)
				{
					var lName = typeName.Substring(1) + ", " + assembly.GetName();
					if (lName.LastIndexOf(',') != lName.IndexOf(','))
					{
						lName = Code.System_SmallTypeName(lName);
					}
					if (lName != null)
					{
						var lType = Type.GetType(lName);
						if (lType != null)
						{
							return lType;
						}
					}
				}
			}
		}

		// Two or more commas mean version details follow, and they are cut off before resolution.
		if (typeName.LastIndexOf(',') != typeName.IndexOf(','))
		{
			typeName = Code.System_SmallTypeName(typeName);
		}

		if (typeName == null)
		{
			return null;
		}

		// Default
		return Type.GetType(typeName);
	}
	/// <summary>
	/// The three known assemblies get a macro plus the simple Name without namespace; other types
	/// keep their type and assembly name.
	/// </summary>
	public static String StringFromType(Type type)
	{
		if (type.Assembly == Platform_Code.gameAssembly)
		{
			return _gameAssemblyMacro + type.Name;
		}
		else if (type.Assembly == Platform_Code.engineAssembly)
		{
			return _engineAssemblyMacro + type.Name;
		}
		else if (type.Assembly == Platform_Code.multiplatAssembly)
		{
			return _multiplatAssemblyMacro + type.Name;
		}

		return Code.System_SmallTypeName(type);
	}

	public static String System_SmallTypeName(String fullName)
	{
		//Assembly Version="0.0.0.0", Culture="neutral", PublicKeyToken="null"
		var lIndex = fullName.IndexOf(',', fullName.IndexOf(',') + 1);
		if (lIndex == -1)
		{
			return null;
		}
		return fullName.Substring(0, lIndex);
	}
	public static String System_SmallTypeName(Type type)
	{
		return Code.System_SmallTypeName(type.AssemblyQualifiedName);
	}

	public static IEnumerable<Type> GetSubclasses(Type pParentType)
	{
		IEnumerable<Type> compatibleTypes = null;
		if (!_subclassMap.TryGetValue(pParentType, out compatibleTypes))
		{
			// The list includes the parent itself, abstract types and interfaces, sorted by
			// FullName within each assembly.
			compatibleTypes = _subclassMap[pParentType] = Platform_Code.beltenexAssemblies
					.SelectMany(x => x.GetTypes()
										.Where(type => pParentType.IsAssignableFrom(type))
										.OrderBy(t => t.FullName)
								)
					.ToArray()
					;
		}
		return compatibleTypes;
	}
	private static Dictionary<Type, IEnumerable<Type>> _subclassMap = new Dictionary<Type, IEnumerable<Type>>();
	/// <summary>
	/// Returns all interfaces of t, then t, then base classes nearest first, stopping before
	/// HasTransform, Object or stopAt; Player : Actor : Thing with stopAt Thing gives interfaces,
	/// Player, Actor.
	/// </summary>
	public static List<Type> GetBaseTypes(Type t, Type stopAt = null)
	{
		List<Type> lBaseTypes = null;

		// The cache was filled with stopAt = Thing, so it is only read for that stopAt.
		if (stopAt == typeof(Thing) && _allThingBaseTypes.TryGetValue(t, out lBaseTypes))
		{
			return lBaseTypes;
		}

		var lTypes = new List<Type>();

		lTypes.AddRange(t.GetInterfaces());
		lTypes.Add(t);

		var baseType = t.BaseType;
		while (baseType != null)
		{
			if (baseType == typeof(HasTransform) || baseType == typeof(System.Object) || baseType == stopAt)
			{
				break;
			}
			lTypes.Add(baseType);
			baseType = baseType.BaseType;
		}

		return lTypes;
	}

	private static Dictionary<Type, Thing> _thingMap = new Dictionary<Type, Thing>();
	/// <summary>
	/// Keeps one instance per type; a null result is not stored, so creation is retried.
	/// </summary>
	public static Thing GetTypeInstance(Type t)
	{
		Thing instance = null;

		if (!_thingMap.TryGetValue(t, out instance))
		{
			var lInstance = Code.CreateObject(t) as Thing;
			if (lInstance != null)
			{
				_thingMap[t] = lInstance;
				instance = lInstance;
			}
		}

		return instance;
	}

	public static Object CreateObject(Type t)
	{
		// Engine objects come only from the prebuilt factories; other types need a public
		// parameterless constructor, and failures are logged and return null.
		if (typeof(IEngineObject).IsAssignableFrom(t))
		{
			Func<Object> lFunc = null;
			if (_constructorParameterExpressions.TryGetValue(t, out lFunc))
			{
				return lFunc();
			}
			return null;
		}
		else
		{
			try
			{
				return Activator.CreateInstance(t);
			}
			catch (Exception e)
			{
				Console.Log("Code.CreateObject failed with exception.", ConsoleSection.Error, e);
				return null;
			}
		}
	}
}
