// The host's part, and no more: BepInEx loads the plug-in, the game updates two Scouts each frame,
// then the plug-in is unloaded. Argument: the path of a .cfg (defaults when none or missing).
using System;
using BepInEx.Configuration;
using BepInEx.Logging;
using CyberpunkScoutTendrils;
using Enemies;
using UnityEngine;

var plugin = new Plugin { Config = new ConfigFile(args.Length > 0 ? args[0] : string.Empty), Log = new ManualLogSource("Cyberpunk Scout Tendrils") };
plugin.Load();

var scouts = new[] { new ScoutAntennaDetection(), new ScoutAntennaDetection() };
for (var s = 0; s < scouts.Length; s++)
    for (var t = 0; t < 3; t++)
    {
        var tendril = new ScoutAntenna { m_colorDefault = new Color(0.1f * (s * 3 + t + 1), 0.2f, 0.3f, 1f) };
        tendril.Children.Add(new Renderer { sharedMaterial = new Material("_EmissionColor") });
        scouts[s].m_activeAntennas.Add(tendril);
    }

void Print(string heading)
{
    Console.WriteLine(heading);
    for (var s = 0; s < scouts.Length; s++)
        for (var t = 0; t < scouts[s].m_activeAntennas.Count; t++)
        {
            var tendril = scouts[s].m_activeAntennas[t];
            var block = new MaterialPropertyBlock();
            ((Renderer)tendril.Children[0]).GetPropertyBlock(block);
            Console.WriteLine($"  scout {s} tendril {t}: color {tendril.m_colorDefault}  emission {block.GetColor("_EmissionColor")}");
        }
}

const float Step = 0.05f;
for (var frame = 0; frame <= 200; frame++)
{
    Time.time = frame * Step;
    foreach (var scout in scouts) scout.Update();
    if (frame % 40 == 0) Print($"t = {Time.time:F2} s");
}
plugin.Unload();
Print("after Unload");
