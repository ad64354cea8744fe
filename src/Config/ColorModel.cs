/*
 * Parses hex color strings into byte RGBA values, formats them back to hex, and interpolates
 * between two colors. RgbaColor stores exact bytes for settings and comparison. ColorSample holds
 * float channels for output; it is unclamped, so scaled RGB can go above 1 while alpha stays as
 * parsed.
 */
using System;
using System.Globalization;

namespace CyberpunkScoutTendrils.Config;

public readonly struct RgbaColor : IEquatable<RgbaColor>
{
    public RgbaColor(byte r, byte g, byte b, byte a = 255) { R = r; G = g; B = b; A = a; }
    public readonly byte R, G, B, A;
    public float Red => R / 255f;
    public float Green => G / 255f;
    public float Blue => B / 255f;
    public float Alpha => A / 255f;

    /// <summary>
    /// After trimming, accepts only "#RRGGBB" or "#RRGGBBAA", with hex digits in either case. For
    /// example, "#FF8000" gives (255,128,0,255). Any other length, a missing '#' or a bad pair
    /// returns false, and color is left as default.
    /// </summary>
    public static bool TryParse(string? text, out RgbaColor color)
    {
        color = default;
        if (text is null) return false;
        var value = text.Trim();
        if ((value.Length != 7 && value.Length != 9) || value[0] != '#') return false;
        if (!byte.TryParse(value[1..3], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var r) ||
            !byte.TryParse(value[3..5], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var g) ||
            !byte.TryParse(value[5..7], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var b)) return false;
        byte a = 255;
        if (value.Length == 9 && !byte.TryParse(value[7..9], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out a)) return false;
        color = new RgbaColor(r, g, b, a);
        return true;
    }

    /// <summary>
    /// Alpha is written whenever the color is not opaque, even if includeAlpha is false, so a
    /// translucent color parses back to the same value.
    /// </summary>
    public string ToHex(bool includeAlpha = false) => includeAlpha || A != 255 ? $"#{R:X2}{G:X2}{B:X2}{A:X2}" : $"#{R:X2}{G:X2}{B:X2}";

    /// <summary>
    /// Clamps t to 0..1 and rounds each channel half away from zero. For example, R going from 0 to
    /// 255 at t=0.5 gives 127.5, which becomes 128.
    /// </summary>
    public static RgbaColor Lerp(RgbaColor from, RgbaColor to, float t)
    {
        t = Clamp01(t);
        return new RgbaColor(
            ToByte(from.R + ((to.R - from.R) * t)),
            ToByte(from.G + ((to.G - from.G) * t)),
            ToByte(from.B + ((to.B - from.B) * t)),
            ToByte(from.A + ((to.A - from.A) * t)));
    }

    /// <summary>
    /// Rounds, then clamps to 0..255 before the byte cast, so the cast never wraps.
    /// </summary>
    private static byte ToByte(float value) => (byte)Math.Min(255, Math.Max(0, Math.Round(value, MidpointRounding.AwayFromZero)));
    public static float Clamp01(float value) => value < 0 ? 0 : value > 1 ? 1 : value;
    public bool Equals(RgbaColor other) => R == other.R && G == other.G && B == other.B && A == other.A;
    public override bool Equals(object? obj) => obj is RgbaColor other && Equals(other);
    public override int GetHashCode() => unchecked((((R * 397) ^ G) * 397 ^ B) * 397 ^ A);
    public override string ToString() => ToHex(A != 255);
}

public readonly struct ColorSample
{
    public ColorSample(float r, float g, float b, float a) { R = r; G = g; B = b; A = a; }
    public readonly float R, G, B, A;

    /// <summary>
    /// The multiplier scales RGB only, with no clamp. For example, Red 1.0 with multiplier 3 gives
    /// R=3, and alpha keeps the color's own value.
    /// </summary>
    public static ColorSample From(RgbaColor color, float multiplier = 1f)
        => new(color.Red * multiplier, color.Green * multiplier, color.Blue * multiplier, color.Alpha);

    /// <summary>
    /// Same blend as RgbaColor.Lerp but kept in floats with no rounding, so values above 1 pass
    /// through.
    /// </summary>
    public static ColorSample Lerp(in ColorSample from, in ColorSample to, float t)
    {
        t = RgbaColor.Clamp01(t);
        return new ColorSample(
            from.R + ((to.R - from.R) * t),
            from.G + ((to.G - from.G) * t),
            from.B + ((to.B - from.B) * t),
            from.A + ((to.A - from.A) * t));
    }

    public ColorSample MultiplyRgb(float multiplier) => new(R * multiplier, G * multiplier, B * multiplier, A);
}
