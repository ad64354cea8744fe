/*
 * Tints the active tendrils of a scout object each time Apply runs, using one shared color cycle.
 * It reaches everything by reflection: it writes a color to each tendril's m_colorDefault and,
 * when glow is on, an emissive color through each renderer's MaterialPropertyBlock. Per scout, it
 * saves each tendril's first-seen color and each renderer's original block, keyed by
 * ReflectionAccess.Identity. Anything not seen in a later call is restored, and disabling settings
 * restores all. Warnings are logged once per key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CyberpunkScoutTendrils.Config;

namespace CyberpunkScoutTendrils.Runtime;

internal sealed class ScoutTendrilEffect
{
    /// <summary>
    /// OriginalColor is read once, when the tendril is first seen, and written back on cleanup or
    /// RestoreAll.
    /// </summary>
    private sealed class TendrilState
    {
        public object Tendril = null!;
        public MemberInfo ColorMember = null!;
        public object? OriginalColor;
    }

    /// <summary>
    /// OriginalBlock is a snapshot taken before the first change. WorkingBlock is reused for every
    /// later update, and the reflected methods are resolved once per renderer.
    /// </summary>
    private sealed class RendererState
    {
        public object Renderer = null!;
        public object OriginalBlock = null!;
        public object WorkingBlock = null!;
        public MethodInfo GetBlock = null!;
        public MethodInfo SetBlock = null!;
        public MethodInfo SetColor = null!;
        public string PropertyName = string.Empty;
    }

    private sealed class ScoutState
    {
        public readonly Dictionary<long, TendrilState> Tendrils = [];
        public readonly Dictionary<long, RendererState> Renderers = [];
    }

    /// <summary>
    /// One engine serves every scout, so all scouts sample from the same cycle.
    /// </summary>
    private readonly ColorCycleEngine _cycle = new();
    private readonly Dictionary<long, ScoutState> _scouts = [];
    /// <summary>
    /// Deduplicates by key, not message. Glow keys include the error text, so each distinct glow
    /// error logs once. The set is never cleared, not even by RestoreAll.
    /// </summary>
    private readonly HashSet<string> _warned = new(StringComparer.Ordinal);
    /// <summary>
    /// Compared by reference in Apply to decide when the cycle must be reconfigured.
    /// </summary>
    private CyberpunkSettings? _settings;

    public void Apply(object scoutInstance, CyberpunkSettings settings, double now, Action<string> logWarning)
    {
        // Storing the disabled settings means the next enabled settings object, always a different
        // reference, reconfigures the cycle.
        if (!settings.Enabled)
        {
            RestoreAll();
            _settings = settings;
            return;
        }
        // A new settings object with equal values still restarts the cycle at now. Passing the
        // same object again keeps the cycle running.
        if (!ReferenceEquals(_settings, settings)) { _settings = settings; _cycle.Configure(settings, now); }

        var scoutId = ReflectionAccess.Identity(scoutInstance);
        if (!_scouts.TryGetValue(scoutId, out var scoutState))
        {
            scoutState = new ScoutState();
            _scouts.Add(scoutId, scoutState);
        }
        // Ids touched in this call. Tracked entries missing from these sets are restored after the
        // loop.
        var seenTendrils = new HashSet<long>();
        var seenRenderers = new HashSet<long>();
        var sample = _cycle.Sample(now);
        foreach (var tendril in ReflectionAccess.ReadActiveTendrils(scoutInstance))
        {
            var colorMember = ReflectionAccess.FindMember(tendril.GetType(), "m_colorDefault");
            var colorType = ReflectionAccess.GetMemberType(colorMember);
            if (colorMember is null || colorType is null)
            {
                WarnOnce("color-member", "Could not find Scout tendril m_colorDefault; tint update skipped.", logWarning);
                continue;
            }
            var tendrilId = ReflectionAccess.Identity(tendril);
            seenTendrils.Add(tendrilId);
            // The original is captured only on first sight, so this type's later writes never
            // replace the saved value.
            if (!scoutState.Tendrils.TryGetValue(tendrilId, out var tendrilState))
            {
                tendrilState = new TendrilState { Tendril = tendril, ColorMember = colorMember, OriginalColor = ReflectionAccess.GetValue(colorMember, tendril) };
                scoutState.Tendrils[tendrilId] = tendrilState;
            }
            // If no color instance can be built, the write is skipped without a warning.
            var color = CreateUnityColor(colorType, sample);
            if (color is not null && !ReflectionAccess.TrySetValue(colorMember, tendril, color))
                WarnOnce("color-write", "Could not write Scout tendril m_colorDefault; renderer glow may still apply.", logWarning);

            // With glow off, renderers are not touched here. RestoreRenderers after the loop puts
            // back any blocks changed earlier.
            if (!settings.GlowEnabled || settings.GlowIntensity <= 0) continue;
            // For example, a sample of (0, 0.96, 1, 1) with intensity 3 becomes (0, 2.88, 3, 1).
            var glowSample = sample.MultiplyRgb((float)settings.GlowIntensity);
            foreach (var renderer in ReflectionAccess.FindRenderers(tendril))
            {
                var rendererId = ReflectionAccess.Identity(renderer);
                // A renderer counts as seen only on success, so a tracked renderer that starts
                // failing is restored by the cleanup below. An empty error, such as no material or
                // no emissive property, logs nothing.
                if (TryApplyEmission(renderer, colorType, glowSample, rendererId, scoutState, out var emissionError)) seenRenderers.Add(rendererId);
                else if (!string.IsNullOrEmpty(emissionError)) WarnOnce("glow-" + emissionError, emissionError, logWarning);
            }
        }
        CleanupStaleTendrils(scoutState, seenTendrils);
        if (settings.GlowEnabled && settings.GlowIntensity > 0) CleanupStaleRenderers(scoutState, seenRenderers);
        else RestoreRenderers(scoutState);
        // Drops a scout with nothing tracked, so scouts without tendrils leave no entry behind.
        if (scoutState.Tendrils.Count == 0 && scoutState.Renderers.Count == 0) _scouts.Remove(scoutId);
    }

    /// <summary>
    /// Null originals are left as they are. Clearing all state means the next Apply captures
    /// originals again from whatever values are present then.
    /// </summary>
    public void RestoreAll()
    {
        foreach (var scout in _scouts.Values)
        {
            foreach (var tendril in scout.Tendrils.Values)
                if (tendril.OriginalColor is not null) ReflectionAccess.TrySetValue(tendril.ColorMember, tendril.Tendril, tendril.OriginalColor);
            RestoreRenderers(scout);
        }
        _scouts.Clear();
    }

    /// <summary>
    /// Reads sharedMaterial and picks the first emissive property it reports. On a renderer's first
    /// success, it resolves the block methods and snapshots the current block. Every call reads the
    /// current block into WorkingBlock so other properties survive, then sets the color and writes
    /// the block back. A false result with an empty error means nothing applicable was found.
    /// Reflection failures become error text.
    /// </summary>
    private bool TryApplyEmission(object renderer, Type colorType, in ColorSample color, long key, ScoutState scoutState, out string error)
    {
        error = string.Empty;
        try
        {
            var materialMember = ReflectionAccess.FindMember(renderer.GetType(), "sharedMaterial");
            var material = ReflectionAccess.GetValue(materialMember, renderer);
            if (material is null) return false;
            var hasProperty = material.GetType().GetMethod("HasProperty", [typeof(string)]);
            if (hasProperty is null) return false;
            // _EmissiveColor is tried before _EmissionColor. The chosen name is cached with the
            // renderer state, so a later material change does not update it.
            var propertyName = new[] { "_EmissiveColor", "_EmissionColor" }.FirstOrDefault(name => (bool)(hasProperty.Invoke(material, [name]) ?? false));
            if (propertyName is null) return false;
            if (!scoutState.Renderers.TryGetValue(key, out var rendererState))
            {
                var propertyBlockType = ReflectionAccess.FindLoadedType("UnityEngine.MaterialPropertyBlock");
                if (propertyBlockType is null) { error = "UnityEngine.MaterialPropertyBlock type is unavailable."; return false; }
                var getBlock = FindPropertyBlockMethod(renderer.GetType(), "GetPropertyBlock", propertyBlockType);
                var setBlock = FindPropertyBlockMethod(renderer.GetType(), "SetPropertyBlock", propertyBlockType);
                var setColor = propertyBlockType.GetMethod("SetColor", [typeof(string), colorType]);
                if (getBlock is null || setBlock is null || setColor is null) { error = "Renderer emissive property-block API is unavailable."; return false; }
                var originalBlock = Activator.CreateInstance(propertyBlockType);
                var workingBlock = Activator.CreateInstance(propertyBlockType);
                if (originalBlock is null || workingBlock is null) { error = "MaterialPropertyBlock construction failed."; return false; }
                // Taken before any write so RestoreRenderer can put the renderer back as it was.
                getBlock.Invoke(renderer, [originalBlock]);
                rendererState = new RendererState { Renderer = renderer, OriginalBlock = originalBlock, WorkingBlock = workingBlock, GetBlock = getBlock, SetBlock = setBlock, SetColor = setColor, PropertyName = propertyName };
                scoutState.Renderers[key] = rendererState;
            }
            rendererState.GetBlock.Invoke(renderer, [rendererState.WorkingBlock]);
            var unityColor = CreateUnityColor(colorType, color);
            if (unityColor is null) return false;
            rendererState.SetColor.Invoke(rendererState.WorkingBlock, [rendererState.PropertyName, unityColor]);
            rendererState.SetBlock.Invoke(renderer, [rendererState.WorkingBlock]);
            return true;
        }
        catch (TargetInvocationException ex) { error = "Emissive property-block call failed: " + (ex.InnerException?.GetType().Name ?? ex.GetType().Name); return false; }
        catch (Exception ex) { error = "Emissive renderer update failed: " + ex.GetType().Name; return false; }
    }

    /// <summary>
    /// Walks up from the renderer's type through its base types. It returns the first method with
    /// this name and a single parameter that accepts the block type, so overloads with more
    /// parameters are skipped.
    /// </summary>
    private static MethodInfo? FindPropertyBlockMethod(Type rendererType, string methodName, Type blockType)
    {
        for (var type = rendererType; type is not null; type = type.BaseType)
        {
            var method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic)
                .FirstOrDefault(candidate => candidate.Name == methodName && candidate.GetParameters().Length == 1 && candidate.GetParameters()[0].ParameterType.IsAssignableFrom(blockType));
            if (method is not null) return method;
        }
        return null;
    }

    /// <summary>
    /// First tries a four-float constructor. If that throws, it creates a default instance and sets
    /// r, g, b and a on that same object, which is then returned. Returns null if both fail.
    /// </summary>
    private static object? CreateUnityColor(Type colorType, in ColorSample color)
    {
        try { return Activator.CreateInstance(colorType, [color.R, color.G, color.B, color.A]); }
        catch
        {
            try
            {
                var result = Activator.CreateInstance(colorType);
                if (result is null) return null;
                SetFloatMember(result, "r", color.R); SetFloatMember(result, "g", color.G); SetFloatMember(result, "b", color.B); SetFloatMember(result, "a", color.A);
                return result;
            }
            catch { return null; }
        }
    }

    /// <summary>
    /// A missing member or a property without a setter is skipped silently.
    /// </summary>
    private static void SetFloatMember(object instance, string name, float value)
    {
        var member = ReflectionAccess.FindMember(instance.GetType(), name);
        if (member is FieldInfo field) field.SetValue(instance, value);
        else if (member is PropertyInfo property && property.SetMethod is not null) property.SetValue(instance, value);
    }

    /// <summary>
    /// The stale keys are copied to an array first so entries can be removed while looping.
    /// </summary>
    private static void CleanupStaleTendrils(ScoutState scout, HashSet<long> seen)
    {
        foreach (var key in scout.Tendrils.Keys.Where(key => !seen.Contains(key)).ToArray())
        {
            var state = scout.Tendrils[key];
            if (state.OriginalColor is not null) ReflectionAccess.TrySetValue(state.ColorMember, state.Tendril, state.OriginalColor);
            scout.Tendrils.Remove(key);
        }
    }

    private static void CleanupStaleRenderers(ScoutState scout, HashSet<long> seen)
    {
        foreach (var key in scout.Renderers.Keys.Where(key => !seen.Contains(key)).ToArray()) RestoreRenderer(scout, key);
    }

    private static void RestoreRenderers(ScoutState scout)
    {
        foreach (var key in scout.Renderers.Keys.ToArray()) RestoreRenderer(scout, key);
    }

    private static void RestoreRenderer(ScoutState scout, long key)
    {
        if (!scout.Renderers.TryGetValue(key, out var state)) return;
        // Exceptions are swallowed and the entry is removed anyway, so a renderer whose restore
        // fails is not retried.
        try { state.SetBlock.Invoke(state.Renderer, [state.OriginalBlock]); } catch { }
        scout.Renderers.Remove(key);
    }

    private void WarnOnce(string key, string message, Action<string> logWarning)
    {
        if (_warned.Add(key)) logWarning(message);
    }
}
