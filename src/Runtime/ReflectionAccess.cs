using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace CyberpunkScoutTendrils.Runtime;

internal static class ReflectionAccess
{
    private const BindingFlags DeclaredInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
    // Keys are handed out once per live object and die with it; hash codes alone can collide.
    private static readonly ConditionalWeakTable<object, StrongBox<long>> Identities = new();
    private static long _nextIdentity;
    // Looked up once it is found: scanning every loaded assembly for each tendril each frame is too slow.
    private static Type? _rendererType;

    public static Type? FindLoadedType(string fullName)
        => AppDomain.CurrentDomain.GetAssemblies().Select(assembly => assembly.GetType(fullName, false)).FirstOrDefault(type => type is not null);

    /// <summary>
    /// Walks up the base types one by one, because private members of a base type are not
    /// returned when asking the derived type.
    /// </summary>
    public static MemberInfo? FindMember(Type type, string name)
    {
        for (Type? current = type; current is not null; current = current.BaseType)
        {
            var member = (MemberInfo?)current.GetField(name, DeclaredInstance) ?? current.GetProperty(name, DeclaredInstance);
            if (member is not null) return member;
        }
        return null;
    }

    public static Type? GetMemberType(MemberInfo? member) => member switch { FieldInfo field => field.FieldType, PropertyInfo property => property.PropertyType, _ => null };

    public static object? GetValue(MemberInfo? member, object target)
    {
        try { return member switch { FieldInfo field => field.GetValue(target), PropertyInfo property => property.GetValue(target), _ => null }; }
        catch { return null; }
    }

    public static bool TrySetValue(MemberInfo member, object target, object value)
    {
        try
        {
            if (member is FieldInfo field) field.SetValue(target, value);
            else if (member is PropertyInfo property && property.SetMethod is not null) property.SetValue(target, value);
            else return false;
            return true;
        }
        catch { return false; }
    }

    public static long Identity(object instance) => Identities.GetValue(instance, _ => new StrongBox<long>(Interlocked.Increment(ref _nextIdentity))).Value;

    public static IEnumerable<object> ReadActiveTendrils(object scout)
        => GetValue(FindMember(scout.GetType(), "m_activeAntennas"), scout) is IEnumerable tendrils ? tendrils.OfType<object>() : [];

    public static IEnumerable<object> FindRenderers(object tendril)
    {
        var rendererType = _rendererType ??= FindLoadedType("UnityEngine.Renderer");
        var getComponents = tendril.GetType().GetMethod("GetComponentsInChildren", [typeof(Type)]);
        if (rendererType is null || getComponents is null) return [];
        return getComponents.Invoke(tendril, [rendererType]) is IEnumerable renderers ? renderers.OfType<object>() : [];
    }
}
