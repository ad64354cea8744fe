using System.Collections.Generic;
using System.Linq;
using CyberpunkScoutTendrils.Config;
using Xunit;

namespace CyberpunkScoutTendrils.Tests;

public sealed class SettingsTests
{
    [Fact]
    public void Normalize_drops_bad_colors_and_restores_the_palette_when_none_is_valid()
    {
        var warnings = new List<string>();
        var settings = CyberpunkSettings.Normalize(new SettingsInput { ColorList = " #ff0000 , nope;\n#00FF0080" }, warnings.Add);
        Assert.Equal(["#FF0000", "#00FF0080"], settings.Colors.Select(color => color.ToString()));
        Assert.Equal(["Ignored invalid color 'nope'. Use #RRGGBB or #RRGGBBAA."], warnings);

        warnings.Clear();
        var fallback = CyberpunkSettings.Normalize(new SettingsInput { ColorList = "red" }, warnings.Add);
        Assert.Equal(["#00F5FF", "#FF2BD6", "#B8FF00", "#8A5CFF"], fallback.Colors.Select(color => color.ToString()));
        Assert.Contains("Colors had no valid Hex entries; built-in neon palette restored.", warnings);
    }

    [Fact]
    public void Normalize_clamps_swaps_and_falls_back_with_a_warning_each()
    {
        var warnings = new List<string>();
        var settings = CyberpunkSettings.Normalize(new SettingsInput
        {
            ColorOrder = " random ", IntervalMode = "5", FixedIntervalSeconds = 0, RandomIntervalMinSeconds = 6, RandomIntervalMaxSeconds = 2,
            BreathMinIntensity = 2, BreathMaxIntensity = 1, GlowIntensity = double.NaN,
        }, warnings.Add);
        Assert.Equal((ColorOrderMode.Random, ColorIntervalMode.Fixed), (settings.ColorOrder, settings.IntervalMode));
        Assert.Equal(0.05, settings.FixedIntervalSeconds);
        Assert.Equal((2, 6), (settings.RandomIntervalMinSeconds, settings.RandomIntervalMaxSeconds));
        Assert.Equal((1, 2), (settings.BreathMinIntensity, settings.BreathMaxIntensity));
        Assert.Equal(3, settings.GlowIntensity);
        Assert.Equal(
            ["Invalid IntervalMode '5'; using Fixed.", "FixedIntervalSeconds clamped to [0.05, 3600].", "Random interval minimum exceeded maximum; values swapped.",
             "Breath minimum intensity exceeded maximum; values swapped.", "Invalid GlowIntensity; using 3."], warnings);
    }
}
