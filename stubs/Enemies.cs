// Stand-in for the game's Scout types that the plug-in reaches by reflection; the game is a host
// and is not rebuilt here.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Enemies;

/// <summary>A Scout tendril.</summary>
public class ScoutAntenna : Component
{
    public Color m_colorDefault;
}

/// <summary>A Scout; the host calls Update once per frame.</summary>
public class ScoutAntennaDetection
{
    public List<ScoutAntenna> m_activeAntennas = [];
    // Not inlined, so that a Harmony patch on it is always reached.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() { }
}
