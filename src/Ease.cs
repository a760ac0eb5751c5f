/*
 * Easing curves written as float extension methods. Most divide t by d, or by d/2 for the in-out
 * curves, which split at the midpoint, and they do not clamp t, so times outside 0 to d
 * extrapolate past the ends. Only ExpoEaseOut, ExpoEaseInOut and the elastic curves pin their
 * ends. EaseTypes names the public curves, EnumToFunc turns a name into an EaseFunc, and
 * RandomEase draws one of them by enum index.
 */
using UnityEngine;

/// <summary>
/// Easing curves in the (time, begin, change, duration) form: each returns begin at time 0 and
/// begin + change at time duration. They also work on a float, as in timer.BounceEaseOut(b, c, d).
/// </summary>
public static class Ease
{
    /// <summary>
    /// Every public curve has this signature, so EnumToFunc can return any of them as an EaseFunc.
    /// </summary>
    public delegate float EaseFunc(float t, float b, float c, float d);

    /// <summary>
    /// RandomEase draws an index from 0 to the member count minus one, so members must keep their
    /// default consecutive values.
    /// </summary>
    public enum EaseTypes
    {
        Linear,
        QuadEaseIn,
        QuadEaseOut,
        CubicEaseIn,
        CubicEaseOut,
        CubicEaseInOut,
        QuintEaseIn,
        CircEaseIn,
        CircEaseOut,
        CircEaseInOut,
        ExpoEaseOut,
        ExpoEaseInOut,
        ElasticEaseOut,
        ElasticEaseInOut,
        ElasticEaseOutIn,
        BounceEaseOut,
    }

    public static EaseFunc EnumToFunc(EaseTypes type)
    {
        switch (type)
        {
            case EaseTypes.QuadEaseIn: return QuadEaseIn;
            case EaseTypes.QuadEaseOut: return QuadEaseOut;
            case EaseTypes.CubicEaseIn: return CubicEaseIn;
            case EaseTypes.CubicEaseOut: return CubicEaseOut;
            case EaseTypes.CubicEaseInOut: return CubicEaseInOut;
            case EaseTypes.QuintEaseIn: return QuintEaseIn;
            case EaseTypes.CircEaseIn: return CircEaseIn;
            case EaseTypes.CircEaseOut: return CircEaseOut;
            case EaseTypes.CircEaseInOut: return CircEaseInOut;
            case EaseTypes.ExpoEaseOut: return ExpoEaseOut;
            case EaseTypes.ExpoEaseInOut: return ExpoEaseInOut;
            case EaseTypes.ElasticEaseOut: return ElasticEaseOut;
            case EaseTypes.ElasticEaseInOut: return ElasticEaseInOut;
            case EaseTypes.ElasticEaseOutIn: return ElasticEaseOutIn;
            case EaseTypes.BounceEaseOut: return BounceEaseOut;
            // Linear has no case of its own, so it and any value outside the enum fall through to
            // this default.
            default: return Linear;
        }
    }

    /// <summary>
    /// Any of the curves above, chosen afresh on each call.
    /// </summary>
    public static float RandomEase(this float t, float b, float c, float d)
    {
        // The integer Random.Range excludes its upper bound, so all 16 members, Linear included,
        // are equally likely.
        int count = System.Enum.GetValues(typeof(EaseTypes)).Length;
        return EnumToFunc((EaseTypes)Random.Range(0, count))(t, b, c, d);
    }

    public static float Linear(this float t, float b, float c, float d)
    {
        return c * t / d + b;
    }

    public static float QuadEaseIn(this float t, float b, float c, float d)
    {
        t /= d;
        return c * t * t + b;
    }

    public static float QuadEaseOut(this float t, float b, float c, float d)
    {
        t /= d;
        return -c * t * (t - 2) + b;
    }

    public static float CubicEaseIn(this float t, float b, float c, float d)
    {
        t /= d;
        return c * t * t * t + b;
    }

    public static float CubicEaseOut(this float t, float b, float c, float d)
    {
        t = t / d - 1;
        return c * (t * t * t + 1) + b;
    }

    public static float CubicEaseInOut(this float t, float b, float c, float d)
    {
        // Here t runs from 0 to 2. For example, d = 1 and t = 0.5 give t = 1, which takes the
        // second half: t becomes -1 and the result is c/2 * (−1 + 2) + b, exactly halfway.
        t /= d / 2;
        if (t < 1)
        {
            return c / 2 * t * t * t + b;
        }
        t -= 2;
        return c / 2 * (t * t * t + 2) + b;
    }

    public static float QuintEaseIn(this float t, float b, float c, float d)
    {
        t /= d;
        return c * t * t * t * t * t + b;
    }

    public static float CircEaseIn(this float t, float b, float c, float d)
    {
        t /= d;
        return -c * (Mathf.Sqrt(1 - t * t) - 1) + b;
    }

    public static float CircEaseOut(this float t, float b, float c, float d)
    {
        t = t / d - 1;
        return c * Mathf.Sqrt(1 - t * t) + b;
    }

    public static float CircEaseInOut(this float t, float b, float c, float d)
    {
        t /= d / 2;
        if (t < 1)
        {
            return -c / 2 * (Mathf.Sqrt(1 - t * t) - 1) + b;
        }
        t -= 2;
        return c / 2 * (Mathf.Sqrt(1 - t * t) + 1) + b;
    }

    public static float ExpoEaseOut(this float t, float b, float c, float d)
    {
        // At t = d the formula still falls short of the end by c/1024, so it returns b + c
        // outright from there on.
        return (t >= d) ? b + c : c * (-Mathf.Pow(2, -10 * t / d) + 1) + b;
    }

    public static float ExpoEaseInOut(this float t, float b, float c, float d)
    {
        // At t = 0 the formula would sit c/2048 above b, so both ends are pinned.
        if (t <= 0)
        {
            return b;
        }
        if (t >= d)
        {
            return b + c;
        }
        t /= d / 2;
        if (t < 1)
        {
            return c / 2 * Mathf.Pow(2, 10 * (t - 1)) + b;
        }
        return c / 2 * (-Mathf.Pow(2, -10 * (t - 1)) + 2) + b;
    }

    public static float ElasticEaseOut(this float t, float b, float c, float d)
    {
        t /= d;
        if (t >= 1)
        {
            return b + c;
        }
        // The period is three tenths of the duration, and s = p/4 shifts the sine to −1 at t = 0.
        // That cancels the + c, so the curve starts at b and settles as the 2^(−10t) factor dies
        // away.
        float p = d * 0.3f;
        float s = p / 4;
        return c * Mathf.Pow(2, -10 * t) * Mathf.Sin((t * d - s) * (2 * Mathf.PI) / p) + c + b;
    }

    /// <summary>
    /// This curve is private and is only reached through ElasticEaseOutIn.
    /// </summary>
    private static float ElasticEaseIn(this float t, float b, float c, float d)
    {
        t /= d;
        if (t >= 1)
        {
            return b + c;
        }
        float p = d * 0.3f;
        float s = p / 4;
        t -= 1;
        return -(c * Mathf.Pow(2, 10 * t) * Mathf.Sin((t * d - s) * (2 * Mathf.PI) / p)) + b;
    }

    public static float ElasticEaseInOut(this float t, float b, float c, float d)
    {
        t /= d / 2;
        if (t >= 2)
        {
            return b + c;
        }
        float p = d * (0.3f * 1.5f);
        float s = p / 4;
        t -= 1;
        if (t < 0)
        {
            return -0.5f * (c * Mathf.Pow(2, 10 * t) * Mathf.Sin((t * d - s) * (2 * Mathf.PI) / p)) + b;
        }
        return c * Mathf.Pow(2, -10 * t) * Mathf.Sin((t * d - s) * (2 * Mathf.PI) / p) * 0.5f + c + b;
    }

    /// <summary>
    /// Springs out to the halfway value, then winds up into the end value.
    /// </summary>
    public static float ElasticEaseOutIn(this float t, float b, float c, float d)
    {
        if (t < d / 2)
        {
            // Doubling t plays a full-length ElasticEaseOut in half the time, covering b to b +
            // c/2. For example, with d = 1, t = 0.75 becomes ElasticEaseIn(0.5, b + c/2, c/2, 1).
            return ElasticEaseOut(t * 2, b, c / 2, d);
        }
        return ElasticEaseIn((t * 2) - d, b + c / 2, c / 2, d);
    }

    public static float BounceEaseOut(this float t, float b, float c, float d)
    {
        // Four parabolic arcs split at 1/2.75, 2/2.75 and 2.5/2.75. Each subtraction centres t on
        // its arc's low point, at 0.75, 0.9375 and 0.984375 of c. For example, t = 0.5 gives
        // 7.5625 * 0.0455² + 0.75 ≈ 0.766 of c.
        t /= d;
        if (t < (1 / 2.75f))
        {
            // 7.5625 is 2.75 squared, so this first arc reaches b + c exactly at t = 1/2.75.
            return c * (7.5625f * t * t) + b;
        }
        else if (t < (2 / 2.75f))
        {
            t -= (1.5f / 2.75f);
            return c * (7.5625f * t * t + 0.75f) + b;
        }
        else if (t < (2.5f / 2.75f))
        {
            t -= (2.25f / 2.75f);
            return c * (7.5625f * t * t + 0.9375f) + b;
        }
        t -= (2.625f / 2.75f);
        return c * (7.5625f * t * t + 0.984375f) + b;
    }
}
