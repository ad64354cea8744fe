/*
 * Turns raw, user-editable values into a fixed, validated settings object, reporting every
 * correction through an optional warning callback instead of throwing. Normalize parses the color
 * list, falling back to a built-in palette when no entry is valid. It reads enum names
 * case-insensitively with a fallback, replaces non-finite numbers with defaults and clamps them to
 * ranges, and swaps min/max pairs given in reverse order. Defaults runs a fresh default input
 * through the same path.
 */
using System;
using System.Collections.Generic;

namespace CyberpunkScoutTendrils.Config;

public enum ColorOrderMode { Fixed, Random }
public enum ColorIntervalMode { Fixed, Random }

/// <summary>
/// These defaults equal the fallbacks Normalize passes to ClampFinite, and ColorList spells out
/// DefaultPalette in hex. Change both sides together.
/// </summary>
public sealed class SettingsInput
{
    public bool Enabled { get; set; } = true;
    public bool GradientEnabled { get; set; } = true;
    public bool BreathEnabled { get; set; } = true;
    public bool GlowEnabled { get; set; } = true;
    public string ColorList { get; set; } = "#00F5FF,#FF2BD6,#B8FF00,#8A5CFF";
    public string ColorOrder { get; set; } = "Fixed";
    public string IntervalMode { get; set; } = "Fixed";
    public double FixedIntervalSeconds { get; set; } = 2.5;
    public double RandomIntervalMinSeconds { get; set; } = 1;
    public double RandomIntervalMaxSeconds { get; set; } = 4;
    public double GradientDurationSeconds { get; set; } = 1.25;
    public double BreathPeriodSeconds { get; set; } = 2.4;
    public double BreathMinIntensity { get; set; } = 0.45;
    public double BreathMaxIntensity { get; set; } = 1.1;
    public double GlowIntensity { get; set; } = 3;
}

public sealed class CyberpunkSettings
{
    /// <summary>
    /// Used only when ColorList yields no valid color at all.
    /// </summary>
    private static readonly RgbaColor[] DefaultPalette = [new RgbaColor(0,245,255), new RgbaColor(255,43,214), new RgbaColor(184,255,0), new RgbaColor(138,92,255)];
    /// <summary>
    /// Only Normalize calls this, after every value is validated. The four switches are copied
    /// straight from input without checks.
    /// </summary>
    private CyberpunkSettings(SettingsInput input, List<RgbaColor> colors, ColorOrderMode order, ColorIntervalMode interval, double fixedInterval, double randomMin, double randomMax, double gradientDuration, double breathPeriod, double breathMin, double breathMax, double glowIntensity)
    {
        Enabled = input.Enabled; GradientEnabled = input.GradientEnabled; BreathEnabled = input.BreathEnabled; GlowEnabled = input.GlowEnabled;
        // Normalize builds a new list on each call, so the read-only wrapper is not shared with
        // any other instance.
        Colors = colors.AsReadOnly(); ColorOrder = order; IntervalMode = interval;
        FixedIntervalSeconds = fixedInterval; RandomIntervalMinSeconds = randomMin; RandomIntervalMaxSeconds = randomMax;
        GradientDurationSeconds = gradientDuration; BreathPeriodSeconds = breathPeriod; BreathMinIntensity = breathMin; BreathMaxIntensity = breathMax; GlowIntensity = glowIntensity;
    }

    public bool Enabled { get; }
    public bool GradientEnabled { get; }
    public bool BreathEnabled { get; }
    public bool GlowEnabled { get; }
    public IReadOnlyList<RgbaColor> Colors { get; }
    public ColorOrderMode ColorOrder { get; }
    public ColorIntervalMode IntervalMode { get; }
    public double FixedIntervalSeconds { get; }
    public double RandomIntervalMinSeconds { get; }
    public double RandomIntervalMaxSeconds { get; }
    public double GradientDurationSeconds { get; }
    public double BreathPeriodSeconds { get; }
    public double BreathMinIntensity { get; }
    public double BreathMaxIntensity { get; }
    public double GlowIntensity { get; }

    /// <summary>
    /// Each read builds a new instance, so code that compares settings by reference sees two reads
    /// as different settings.
    /// </summary>
    public static CyberpunkSettings Defaults => Normalize(new SettingsInput());

    /// <summary>
    /// A null input is treated as all defaults. The warning callback may be null, in which case
    /// corrections happen silently.
    /// </summary>
    public static CyberpunkSettings Normalize(SettingsInput input, Action<string>? warning = null)
    {
        input ??= new SettingsInput();
        var colors = ParseColorList(input.ColorList, warning);
        if (colors.Count == 0)
        {
            warning?.Invoke("Colors had no valid Hex entries; built-in neon palette restored.");
            colors.AddRange(DefaultPalette);
        }
        var order = ParseEnum(input.ColorOrder, ColorOrderMode.Fixed, "ColorOrder", warning);
        var interval = ParseEnum(input.IntervalMode, ColorIntervalMode.Fixed, "IntervalMode", warning);
        var fixedInterval = ClampFinite(input.FixedIntervalSeconds, 2.5, 0.05, 3600, "FixedIntervalSeconds", warning);
        var randomMin = ClampFinite(input.RandomIntervalMinSeconds, 1, 0.05, 3600, "RandomIntervalMinSeconds", warning);
        var randomMax = ClampFinite(input.RandomIntervalMaxSeconds, 4, 0.05, 3600, "RandomIntervalMaxSeconds", warning);
        // Both values are already clamped to 0.05..3600 here. For example, min 5 and max 2 become
        // min 2 and max 5.
        if (randomMin > randomMax) { warning?.Invoke("Random interval minimum exceeded maximum; values swapped."); (randomMin, randomMax) = (randomMax, randomMin); }
        // Zero is allowed, unlike the interval and breath period values, which have positive
        // minimums.
        var gradientDuration = ClampFinite(input.GradientDurationSeconds, 1.25, 0, 3600, "GradientDurationSeconds", warning);
        var breathPeriod = ClampFinite(input.BreathPeriodSeconds, 2.4, 0.1, 3600, "BreathPeriodSeconds", warning);
        var breathMin = ClampFinite(input.BreathMinIntensity, 0.45, 0, 16, "BreathMinIntensity", warning);
        var breathMax = ClampFinite(input.BreathMaxIntensity, 1.1, 0, 16, "BreathMaxIntensity", warning);
        // Same swap rule as the random interval pair, applied after each value is clamped to
        // 0..16.
        if (breathMin > breathMax) { warning?.Invoke("Breath minimum intensity exceeded maximum; values swapped."); (breathMin, breathMax) = (breathMax, breathMin); }
        var glow = ClampFinite(input.GlowIntensity, 3, 0, 32, "GlowIntensity", warning);
        return new CyberpunkSettings(input, colors, order, interval, fixedInterval, randomMin, randomMax, gradientDuration, breathPeriod, breathMin, breathMax, glow);
    }

    /// <summary>
    /// Splits on comma, semicolon and line breaks and drops empty pieces. Duplicates are kept and
    /// null gives an empty list. For example, "#FF0000; bad,#00FF00" yields two colors and one
    /// warning.
    /// </summary>
    public static List<RgbaColor> ParseColorList(string? text, Action<string>? warning = null)
    {
        var colors = new List<RgbaColor>();
        var parts = (text ?? string.Empty).Split([',', ';', '\r', '\n'], StringSplitOptions.RemoveEmptyEntries);
        foreach (var part in parts)
        {
            var candidate = part.Trim();
            if (RgbaColor.TryParse(candidate, out var color)) colors.Add(color);
            else warning?.Invoke($"Ignored invalid color '{candidate}'. Use #RRGGBB or #RRGGBBAA.");
        }
        return colors;
    }

    /// <summary>
    /// Matching is case-insensitive, so "random" maps to Random. Enum.TryParse also accepts numeric
    /// strings, and IsDefined rejects numbers with no named member, such as "7". A null raw value
    /// falls back.
    /// </summary>
    private static T ParseEnum<T>(string? raw, T fallback, string key, Action<string>? warning) where T : struct
    {
        if (Enum.TryParse<T>(raw?.Trim(), true, out var value) && Enum.IsDefined(typeof(T), value)) return value;
        warning?.Invoke($"Invalid {key} '{raw}'; using {fallback}.");
        return fallback;
    }

    /// <summary>
    /// NaN or infinity is replaced by the fallback first, then the value is clamped. A second
    /// warning is raised only if clamping moved the value by more than 1e-9. For example,
    /// GlowIntensity 50 becomes 32.
    /// </summary>
    private static double ClampFinite(double value, double fallback, double min, double max, string key, Action<string>? warning)
    {
        if (double.IsNaN(value) || double.IsInfinity(value)) { warning?.Invoke($"Invalid {key}; using {fallback}."); value = fallback; }
        var clamped = value < min ? min : value > max ? max : value;
        if (Math.Abs(clamped - value) > 0.000000001) warning?.Invoke($"{key} clamped to [{min}, {max}].");
        return clamped;
    }
}
