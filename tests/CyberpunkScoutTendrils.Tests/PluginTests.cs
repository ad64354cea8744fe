using System;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using Enemies;
using UnityEngine;
using Xunit;

namespace CyberpunkScoutTendrils.Tests;

public sealed class PluginTests
{
    [Fact]
    public void Loaded_plugin_tints_on_scout_update_restores_when_disabled_and_warns_about_a_bad_value()
    {
        var path = Path.GetTempFileName();
        File.WriteAllText(path, "[General]\nEnabled = true\n[Colors]\nColors = #00FF00, oops\n[Breath]\nBreathEnabled = false\n");
        var output = new StringWriter();
        var console = Console.Out;
        Console.SetOut(output);
        var plugin = new Plugin { Config = new ConfigFile(path), Log = new ManualLogSource("test") };
        try
        {
            plugin.Load();
            var original = new Color(0.1f, 0.2f, 0.3f, 1);
            var scout = new ScoutAntennaDetection { m_activeAntennas = { new ScoutAntenna { m_colorDefault = original } } };
            Time.time = 0;
            scout.Update();
            Assert.Equal(new Color(0, 1, 0, 1), scout.m_activeAntennas[0].m_colorDefault);
            plugin.Config.Bind("General", "Enabled", true, string.Empty).Value = false;
            scout.Update();
            Assert.Equal(original, scout.m_activeAntennas[0].m_colorDefault);
            Assert.Contains("Ignored invalid color 'oops'.", output.ToString());
        }
        finally
        {
            plugin.Unload();
            Console.SetOut(console);
            File.Delete(path);
        }
    }
}
