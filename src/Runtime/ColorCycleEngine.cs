using System;
using CyberpunkScoutTendrils.Config;

namespace CyberpunkScoutTendrils.Runtime;

internal sealed class ColorCycleEngine
{
    private readonly Random _random = new();
    private CyberpunkSettings _settings = CyberpunkSettings.Defaults;
    private int _index;
    private double _start, _lastSwitch, _nextSwitch;
    private ColorSample _fadeFrom;

    public void Configure(CyberpunkSettings settings, double now)
    {
        _settings = settings; _index = 0; _start = _lastSwitch = now;
        // Fading from the first color to itself shows it at once.
        _fadeFrom = ColorSample.From(settings.Colors[0]);
        _nextSwitch = now + NextInterval();
    }

    public ColorSample Sample(double now)
    {
        // Every switch up to now is passed in turn, so a long frame does not stall the cycle.
        while (now >= _nextSwitch)
        {
            _fadeFrom = Blend(_nextSwitch);
            _lastSwitch = _nextSwitch;
            _index = NextIndex();
            _nextSwitch += NextInterval();
        }
        var color = Blend(now);
        if (!_settings.BreathEnabled) return color;
        // The cosine starts the breath at its minimum and reaches the maximum half a period later.
        var swing = 0.5 - (0.5 * Math.Cos(2 * Math.PI * (now - _start) / _settings.BreathPeriodSeconds));
        return color.MultiplyRgb((float)(_settings.BreathMinIntensity + ((_settings.BreathMaxIntensity - _settings.BreathMinIntensity) * swing)));
    }

    /// <summary>
    /// The color at a time since the last switch, before breath; a fade starts from the color
    /// shown at the switch, so a switch during a fade does not jump.
    /// </summary>
    private ColorSample Blend(double time)
    {
        var target = ColorSample.From(_settings.Colors[_index]);
        var fade = _settings.GradientDurationSeconds;
        return _settings.GradientEnabled && fade > 0 ? ColorSample.Lerp(_fadeFrom, target, (float)((time - _lastSwitch) / fade)) : target;
    }

    private double NextInterval() => _settings.IntervalMode == ColorIntervalMode.Fixed
        ? _settings.FixedIntervalSeconds
        : _settings.RandomIntervalMinSeconds + (_random.NextDouble() * (_settings.RandomIntervalMaxSeconds - _settings.RandomIntervalMinSeconds));

    private int NextIndex()
    {
        var count = _settings.Colors.Count;
        if (_settings.ColorOrder == ColorOrderMode.Fixed || count < 2) return (_index + 1) % count;
        // Drawing from the other colors only keeps a random switch from repeating the current one.
        var next = _random.Next(count - 1);
        return next >= _index ? next + 1 : next;
    }
}
