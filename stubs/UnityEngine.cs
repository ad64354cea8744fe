// Stand-in for the Unity engine types that the plug-in reaches by reflection; Unity is a host and
// is not rebuilt here. Only the members the plug-in, the example and the tests call.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine;

public struct Color
{
    public float r, g, b, a;
    public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
    public override string ToString() => $"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})";
}

public class Component
{
    /// <summary>Stands for the child objects of this component's game object.</summary>
    public List<Component> Children { get; } = [];
    public Component[] GetComponentsInChildren(Type type)
        => (type.IsInstanceOfType(this) ? [this] : Array.Empty<Component>()).Concat(Children.SelectMany(child => child.GetComponentsInChildren(type))).ToArray();
}

public class Renderer : Component
{
    private readonly MaterialPropertyBlock _block = new();
    public Material? sharedMaterial { get; set; }
    public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.CopyFrom(_block);
    public void SetPropertyBlock(MaterialPropertyBlock properties) => _block.CopyFrom(properties);
}

public class Material
{
    private readonly HashSet<string> _properties;
    public Material(params string[] properties) => _properties = [.. properties];
    public bool HasProperty(string name) => _properties.Contains(name);
}

public class MaterialPropertyBlock
{
    private readonly Dictionary<string, Color> _colors = [];
    public void SetColor(string name, Color value) => _colors[name] = value;
    public Color GetColor(string name) => _colors.TryGetValue(name, out var value) ? value : default;
    internal void CopyFrom(MaterialPropertyBlock other) { _colors.Clear(); foreach (var pair in other._colors) _colors[pair.Key] = pair.Value; }
}

/// <summary>The host advances time between frames.</summary>
public static class Time
{
    public static float time { get; set; }
}
