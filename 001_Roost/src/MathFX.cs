using UnityEngine;

/// <summary>
/// Interpolation helpers.
/// </summary>
public static class MathFX
{
    /// <summary>
    /// Lerp eased out along a quarter sine: fast at the start, slowing to a stop at the end.
    /// </summary>
    public static float Sinerp(float start, float end, float value)
    {
        return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
    }
}
