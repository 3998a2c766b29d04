// Stand-in for the EasingFunction helper class: the easing curves the game calls, with their real maths.
// The one-argument curves take a progress 0..1; ExpoEaseInOut moves from start to end over duration.
using System;

public static class EasingFunction
{
    public static float EaseOutElastic(float value)
    {
        if (value <= 0f) return 0f;
        if (value >= 1f) return 1f;
        const double period = 0.3;
        return (float)(Math.Pow(2, -10 * value) * Math.Sin((value - period / 4) * (2 * Math.PI) / period) + 1);
    }

    public static float EaseOutBack(float value)
    {
        const float s = 1.70158f;
        value -= 1f;
        return value * value * ((s + 1f) * value + s) + 1f;
    }

    public static float EaseOutCubic(float value)
    {
        value -= 1f;
        return value * value * value + 1f;
    }

    public static float EaseInQuint(float value)
    {
        return value * value * value * value * value;
    }

    public static float EaseInOutQuint(float value)
    {
        if (value < 0.5f) return 16f * value * value * value * value * value;
        value = 2f * value - 2f;
        return 1f + value * value * value * value * value / 2f;
    }

    /// <summary>Exponential ease in and out from start (time 0) to end (time duration); clamped outside.</summary>
    public static float ExpoEaseInOut(float time, float start, float end, float duration)
    {
        float x = duration > 0f ? time / duration : 1f;
        float eased;
        if (x <= 0f) eased = 0f;
        else if (x >= 1f) eased = 1f;
        else if (x < 0.5f) eased = (float)Math.Pow(2, 20 * x - 10) / 2f;
        else eased = (2f - (float)Math.Pow(2, -20 * x + 10)) / 2f;
        return start + (end - start) * eased;
    }
}
