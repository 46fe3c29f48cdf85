using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Linq.Expressions;
using System.Reflection;

#if CONTENT || EDITOR
public class AccessorInfo
{
    public Type type;
    public Action<object, object> setAccessor;
    public Func<object, object> getAccessor;
}

public class ClassMember
{
    public object _value;

    public string name;

    //member variable info
    public Type _type;
    public FieldInfo _field;
    public PropertyInfo _property;

    public ClassMember(string pName, Type pType, object pMemberInfo)
    {
        _type = pType;

        name = pName;
        _field = pMemberInfo as FieldInfo;
        _property = pMemberInfo as PropertyInfo;
    }

    public virtual Type type { get { return _field != null ? _field.FieldType : _property.PropertyType; } }

    public virtual object GetValue(object instance)
    {
        if (_type != instance.GetType())
            throw new Exception("Type '" + instance.GetType().ToString() + "' doesn't match the type '" + _type.ToString() + "' on class member '" + name + "'.");

        if (instance != _value)
        {
            _value = instance;
        }
        return _field != null ? _field.GetValue(instance) : _property.GetValue(instance, null);
    }

    public virtual void SetValue(object instance, object value)
    {
        if (_type != instance.GetType())
            throw new Exception("Type '" + instance.GetType().ToString() + "' doesn't match the type '" + _type.ToString() + "' on class member '" + name + "'.");

        if (instance != _value)
        {
            _value = instance;
        }
        if (_field != null)
            _field.SetValue(instance, value);
        else
            _property.SetValue(instance, value, null);
    }
}

public class InvalidClassMember : ClassMember
{
    public InvalidClassMember(string pName) : base(pName, null, null) { }

    public override Type type { get { return GetType(); } }

    public override object GetValue(object instance)
    {
        throw new Exception("Trying to GetValue from invalid class member '" + name + "'.");
    }

    public override void SetValue(object instance, object value)
    {
        Console.Log("Cannot set value on invalid class member '" + name + "'.");
    }
}


public static class Platform_Code
{
    private static Dictionary<Type, List<ClassMember>> _classMembers = new Dictionary<Type, List<ClassMember>>();
    private static Dictionary<Type, Dictionary<string, ClassMember>> _classMemberNames = new Dictionary<Type, Dictionary<string, ClassMember>>();
    
    public static Assembly gameAssembly;
    public static Assembly engineAssembly;
    public static Assembly multiplatAssembly;

    public static List<Assembly> beltenexAssemblies { get { return new List<Assembly> { gameAssembly, engineAssembly, multiplatAssembly }; } }

    public static void AssignMultiplatAssembly()
    {
        multiplatAssembly = Assembly.GetExecutingAssembly();
    }

    //Class member and attributes
    public static List<ClassMember> GetMembers<T>()
    {
        return GetMembers(typeof(T));
    }

    public static List<ClassMember> GetMembers(Type t)
    {
        List<ClassMember> members = null;

        if (_classMembers.TryGetValue(t, out members))
            return members;

        _classMemberNames[t] = new Dictionary<string, ClassMember>();

        members = new List<ClassMember>();

        FieldInfo[] fields = t.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
        PropertyInfo[] properties = t.GetProperties(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);

        foreach (FieldInfo field in fields)
        {
            ClassMember member = new ClassMember(field.Name, t, field);
            _classMemberNames[t][field.Name] = member;
            members.Add(member);
        }

        foreach (PropertyInfo property in properties)
        {
            ClassMember member = new ClassMember(property.Name, t, property);
            _classMemberNames[t][property.Name] = member;
            members.Add(member);
        }

        _classMembers[t] = members;
        return members;
    }

    public static ClassMember GetMember<T>(string name)
    {
        return GetMember(typeof(T), name);
    }

    public static ClassMember GetMember(Type t, string name)
    {
        Dictionary<string, ClassMember> members = null;

        if (!_classMemberNames.TryGetValue(t, out members))
        {
            GetMembers(t);
            if (!_classMemberNames.TryGetValue(t, out members))
                return null;
        }

        ClassMember member = null;
        members.TryGetValue(name, out member);

        return member;
    }

    public static Dictionary<Type, Dictionary<string, AccessorInfo>> _accessorCache = new Dictionary<Type, Dictionary<string, AccessorInfo>>();

    public static AccessorInfo GetAccessorInfo(Type t, string name, FieldInfo field = null, PropertyInfo property = null)
    {
        AccessorInfo accessorInfo = null;

        Dictionary<string, AccessorInfo> typeCache = null;
        if (_accessorCache.TryGetValue(t, out typeCache))
        {
            if (typeCache.TryGetValue(name, out accessorInfo))
                return accessorInfo;
        }
        else
            _accessorCache[t] = new Dictionary<string, AccessorInfo>();

        accessorInfo = CreateAccessor(field, property, t, name);

        _accessorCache[t][name] = accessorInfo;
        return accessorInfo;
    }

    public static AccessorInfo CreateAccessor(FieldInfo field, PropertyInfo property, Type t, string name)
    {
        AccessorInfo accessorInfo = null;

        if (field == null && property == null)
        {
            BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            field = t.GetField(name, flags);
            if (field == null)
                property = t.GetProperty(name, flags);
        }

        if (field != null)
        {
            accessorInfo = new AccessorInfo();
            accessorInfo.type = field.FieldType;

            // A readonly field has no setter.
            if (!field.IsInitOnly)
                accessorInfo.setAccessor = BuildSetAccessorField(t, field);
            accessorInfo.getAccessor = BuildGetAccessorField(t, field);
        }
        else if (property != null)
        {
            accessorInfo = new AccessorInfo();
            accessorInfo.type = property.PropertyType;

            MethodInfo setMethod = property.GetSetMethod(true);
            if (setMethod != null)
                accessorInfo.setAccessor = BuildSetAccessorProperty(t, setMethod);
            accessorInfo.getAccessor = BuildGetAccessorProperty(t, property);
        }
        return accessorInfo;
    }

    //This does not work with value types.
    public static Action<object, object> BuildSetAccessorProperty(Type t, MethodInfo method)
    {
        ParameterExpression o = Expression.Parameter(typeof(object), "o");
        ParameterExpression value = Expression.Parameter(typeof(object));
        return Expression.Lambda<Action<object, object>>(Expression.Call(method.IsStatic ? null : Expression.Convert(o, method.DeclaringType), method, Expression.Convert(value, method.GetParameters()[0].ParameterType)), new ParameterExpression[] { o, value }).Compile();
    }
    
    public static Action<object, object> BuildSetAccessorField(Type t, FieldInfo field)
    {
        ParameterExpression targetExp = Expression.Parameter(typeof(object), "target");
        ParameterExpression valueExp = Expression.Parameter(typeof(object), "value");

        return Expression.Lambda<Action<object, object>>(
            Expression.Assign(Expression.Field(field.IsStatic ? null : (Expression)Expression.Convert(targetExp, t), field), Expression.Convert(valueExp, field.FieldType)),
            targetExp, valueExp
        ).Compile();
    }

    //This does not work with value types.
    public static Func<object, object> BuildGetAccessorProperty(Type t, PropertyInfo property)
    {
        if (property.GetGetMethod(true) == null)
            return null;

        ParameterExpression o = Expression.Parameter(typeof(object), "o");
        return Expression.Lambda<Func<object, object>>(Expression.Convert(Expression.Property(property.GetGetMethod(true).IsStatic ? null : Expression.Convert(o, t), property), typeof(object)), new ParameterExpression[] { o }).Compile();
    }
    
    public static Func<object, object> BuildGetAccessorField(Type t, FieldInfo field)
    {
        ParameterExpression targetExp = Expression.Parameter(typeof(object), "o");
        return Expression.Lambda<Func<object, object>>(
            Expression.Convert(
                Expression.Field(field.IsStatic ? null : (Expression)Expression.Convert(targetExp, t), field),
                typeof(object)
            ),
            targetExp
        ).Compile();
    }
}

#endif
