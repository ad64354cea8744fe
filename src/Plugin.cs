using BepInEx;
using BepInEx.Unity.IL2CPP;
using CyberpunkScoutTendrils.Config;
using CyberpunkScoutTendrils.Runtime;
using HarmonyLib;

namespace CyberpunkScoutTendrils;

[BepInPlugin(Guid, "Cyberpunk Scout Tendrils", "1.0.0")]
public sealed class Plugin : BasePlugin
{
    private const string Guid = "cyberpunk.scout.tendrils";
    // Harmony postfixes are static, so the loaded plug-in is reached through this field.
    private static Plugin? _loaded;
    private readonly ScoutTendrilEffect _effect = new();
    private CyberpunkSettings _settings = CyberpunkSettings.Defaults;
    private Harmony? _harmony;

    public override void Load()
    {
        var defaults = new SettingsInput();
        var enabled = Config.Bind("General", "Enabled", defaults.Enabled, "Tints Scout tendrils; false puts every original color back.");
        var colors = Config.Bind("Colors", "Colors", defaults.ColorList, "Palette of #RRGGBB or #RRGGBBAA colors, separated by commas or semicolons.");
        var order = Config.Bind("Colors", "ColorOrder", defaults.ColorOrder, "Fixed cycles the palette in order; Random picks another color at each switch.");
        var intervalMode = Config.Bind("Colors", "IntervalMode", defaults.IntervalMode, "Fixed holds each color FixedIntervalSeconds; Random draws between the Random bounds.");
        var fixedInterval = Config.Bind("Colors", "FixedIntervalSeconds", defaults.FixedIntervalSeconds, "Seconds each color is held in Fixed mode.");
        var randomMin = Config.Bind("Colors", "RandomIntervalMinSeconds", defaults.RandomIntervalMinSeconds, "Shortest random interval in seconds.");
        var randomMax = Config.Bind("Colors", "RandomIntervalMaxSeconds", defaults.RandomIntervalMaxSeconds, "Longest random interval in seconds.");
        var gradient = Config.Bind("Gradient", "GradientEnabled", defaults.GradientEnabled, "Fades from one color to the next.");
        var gradientDuration = Config.Bind("Gradient", "GradientDurationSeconds", defaults.GradientDurationSeconds, "Fade length in seconds; 0 switches at once.");
        var breath = Config.Bind("Breath", "BreathEnabled", defaults.BreathEnabled, "Swings the intensity up and down.");
        var breathPeriod = Config.Bind("Breath", "BreathPeriodSeconds", defaults.BreathPeriodSeconds, "Seconds for one breath.");
        var breathMin = Config.Bind("Breath", "BreathMinIntensity", defaults.BreathMinIntensity, "Lowest breath intensity.");
        var breathMax = Config.Bind("Breath", "BreathMaxIntensity", defaults.BreathMaxIntensity, "Highest breath intensity.");
        var glow = Config.Bind("Glow", "GlowEnabled", defaults.GlowEnabled, "Makes the tendril renderers glow in the cycle's color.");
        var glowIntensity = Config.Bind("Glow", "GlowIntensity", defaults.GlowIntensity, "Multiplier of the glow color; 0 turns the glow off.");
        // Each change makes a new settings object, which the effect takes as a restart of the cycle.
        void Reload() => _settings = CyberpunkSettings.Normalize(new SettingsInput
        {
            Enabled = enabled.Value, ColorList = colors.Value, ColorOrder = order.Value, IntervalMode = intervalMode.Value,
            FixedIntervalSeconds = fixedInterval.Value, RandomIntervalMinSeconds = randomMin.Value, RandomIntervalMaxSeconds = randomMax.Value,
            GradientEnabled = gradient.Value, GradientDurationSeconds = gradientDuration.Value, BreathEnabled = breath.Value, BreathPeriodSeconds = breathPeriod.Value,
            BreathMinIntensity = breathMin.Value, BreathMaxIntensity = breathMax.Value, GlowEnabled = glow.Value, GlowIntensity = glowIntensity.Value,
        }, Log.LogWarning);
        Reload();
        Config.SettingChanged += (_, _) => Reload();

        // The game's types are reached by name only, as everywhere else in the plug-in.
        var scoutType = ReflectionAccess.FindLoadedType("Enemies.ScoutAntennaDetection");
        if (scoutType is null) { Log.LogWarning("Could not find Enemies.ScoutAntennaDetection; Scout tendrils stay untouched."); return; }
        _loaded = this;
        _harmony = new Harmony(Guid);
        _harmony.Patch(AccessTools.Method(scoutType, "Update"), postfix: new HarmonyMethod(typeof(Plugin), nameof(AfterScoutUpdate)));
    }

    public override bool Unload()
    {
        _effect.RestoreAll();
        _harmony?.UnpatchAll(Guid);
        return true;
    }

    private static void AfterScoutUpdate(object __instance)
    {
        if (_loaded is { } plugin) plugin._effect.Apply(__instance, plugin._settings, UnityEngine.Time.time, plugin.Log.LogWarning);
    }
}
