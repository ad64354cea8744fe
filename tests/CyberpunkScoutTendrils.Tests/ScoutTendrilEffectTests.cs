using System;
using System.Collections.Generic;
using System.Linq;
using CyberpunkScoutTendrils.Config;
using CyberpunkScoutTendrils.Runtime;
using Enemies;
using UnityEngine;
using Xunit;

namespace CyberpunkScoutTendrils.Tests;

public sealed class ScoutTendrilEffectTests
{
    private static readonly Color Red = new(1, 0, 0, 1), Original = new(0.1f, 0.2f, 0.3f, 1), OriginalGlow = new(0.5f, 0.5f, 0.5f, 1);
    private readonly ScoutTendrilEffect _effect = new();
    private readonly List<string> _warnings = [];

    // One red color without gradient or breath, so every frame samples exactly red.
    private static CyberpunkSettings Settings(bool enabled = true, bool glow = true, double glowIntensity = 2)
        => CyberpunkSettings.Normalize(new SettingsInput { Enabled = enabled, ColorList = "#FF0000", GradientEnabled = false, BreathEnabled = false, GlowEnabled = glow, GlowIntensity = glowIntensity });

    private static ScoutAntennaDetection Scout(params string[][] materials)
    {
        var scout = new ScoutAntennaDetection();
        foreach (var properties in materials)
        {
            var renderer = new Renderer { sharedMaterial = new Material(properties) };
            var block = new MaterialPropertyBlock();
            foreach (var name in properties) block.SetColor(name, OriginalGlow);
            renderer.SetPropertyBlock(block);
            var tendril = new ScoutAntenna { m_colorDefault = Original };
            tendril.Children.Add(renderer);
            scout.m_activeAntennas.Add(tendril);
        }
        return scout;
    }

    private static Color Emission(ScoutAntenna tendril, string name)
    {
        var block = new MaterialPropertyBlock();
        ((Renderer)tendril.Children[0]).GetPropertyBlock(block);
        return block.GetColor(name);
    }

    private void Apply(ScoutAntennaDetection scout, CyberpunkSettings settings) => _effect.Apply(scout, settings, 0, _warnings.Add);

    [Fact]
    public void Tint_colors_every_active_tendril_and_restores_one_that_leaves()
    {
        var scout = Scout(["_EmissionColor"], ["_EmissionColor"]);
        var (kept, leaving) = (scout.m_activeAntennas[0], scout.m_activeAntennas[1]);
        var settings = Settings();
        Apply(scout, settings);
        Assert.All(scout.m_activeAntennas, tendril => Assert.Equal(Red, tendril.m_colorDefault));
        scout.m_activeAntennas.Remove(leaving);
        Apply(scout, settings);
        Assert.Equal((Red, Original), (kept.m_colorDefault, leaving.m_colorDefault));
        Assert.Equal(OriginalGlow, Emission(leaving, "_EmissionColor"));
    }

    [Fact]
    public void Glow_writes_the_first_emission_property_times_intensity_and_skips_materials_without_one()
    {
        var scout = Scout(["_EmissionColor", "_EmissiveColor"], ["_EmissionColor"], ["_MainColor"]);
        Apply(scout, Settings());
        var tendrils = scout.m_activeAntennas;
        Assert.Equal((new Color(2, 0, 0, 1), OriginalGlow), (Emission(tendrils[0], "_EmissiveColor"), Emission(tendrils[0], "_EmissionColor")));
        Assert.Equal(new Color(2, 0, 0, 1), Emission(tendrils[1], "_EmissionColor"));
        Assert.Equal(OriginalGlow, Emission(tendrils[2], "_MainColor"));
    }

    [Theory]
    [InlineData(false, 2)]
    [InlineData(true, 0)]
    public void Turning_glow_off_puts_the_original_block_back_and_keeps_the_tint(bool glow, double intensity)
    {
        var scout = Scout(["_EmissionColor"]);
        Apply(scout, Settings());
        Apply(scout, Settings(glow: glow, glowIntensity: intensity));
        Assert.Equal((Red, OriginalGlow), (scout.m_activeAntennas[0].m_colorDefault, Emission(scout.m_activeAntennas[0], "_EmissionColor")));
    }

    [Fact]
    public void Disabling_restores_everything_and_enabling_again_captures_fresh_originals()
    {
        var scout = Scout(["_EmissionColor"]);
        var tendril = scout.m_activeAntennas[0];
        Apply(scout, Settings());
        Apply(scout, Settings(enabled: false));
        Assert.Equal((Original, OriginalGlow), (tendril.m_colorDefault, Emission(tendril, "_EmissionColor")));

        var changedByGame = new Color(0, 0, 1, 1);
        tendril.m_colorDefault = changedByGame;
        Apply(scout, Settings());
        Assert.Equal(Red, tendril.m_colorDefault);
        Apply(scout, Settings(enabled: false));
        Assert.Equal(changedByGame, tendril.m_colorDefault);
    }

    private sealed class BareTendril { }
    private sealed class BareScout { public List<object> m_activeAntennas = [new BareTendril()]; }

    [Fact]
    public void A_tendril_without_a_color_member_warns_once()
    {
        var scout = new BareScout();
        var settings = Settings();
        for (var frame = 0; frame < 3; frame++) _effect.Apply(scout, settings, frame, _warnings.Add);
        Assert.Equal(["Could not find Scout tendril m_colorDefault; tint update skipped."], _warnings);
    }
}
