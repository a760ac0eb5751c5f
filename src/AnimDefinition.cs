/*
 * Describes sprite animations as serializable data: an AnimDefinition asset holds flipbook
 * sprites, optional underlay and overlay definitions, and a list of TweenDefinitions tagged with
 * occasion flags. A TweenDefinition evaluates its TweenStack at a normalized time t. It folds
 * every non-alpha tween into one offset, rotation and scale that start from identity values, and
 * it averages the alpha tweens. Each Tween first reshapes t through its easing, then interpolates
 * across its range or, for the random easings, from a value rolled again on every call.
 */
using CAS.GoldenScissors;
using UnityEngine;
using System;
using UnityEngine.Serialization;


using System.Linq;

[System.Serializable]
public class TweenDefinition {

    /// <summary>
    /// Values are single bits, so one definition can combine several occasions with bitwise OR;
    /// INVALID is zero, meaning no flag is set.
    /// </summary>
    [Flags]
    public enum OccasionEnum {
        INVALID         = 0,
        Idle            = 1 << 1,
        Tap             = 1 << 2,
        React           = 1 << 3,
        Action          = 1 << 4,
        EnterPositive   = 1 << 5,
        EnterNegative   = 1 << 6,
        Tink            = 1 << 7,
        Mistake         = 1 << 8,
        PreGame         = 1 << 9,
        InputBuffered   = 1 << 10,

    }
    public OccasionEnum Occasion = OccasionEnum.Idle;
    public bool IsToBeat = false;
    public bool Loop = false;
    /// <summary>
    /// The Range attribute limits the inspector value to 0.01 through 5 seconds.
    /// </summary>
    [Range(0.01f,5)]
    [Tooltip("Only used if IsToBeat == false")]
    public float DurationInSeconds = 0.5f;
    public bool AssignPivot = true;
    [Tooltip("Only used if AssignPivot == true")]
    public Vector2 Pivot = Vector2.zero;
    public bool RepivotUnderlay = true;
    public bool RepivotOverlay = true;

    [Serializable]
    public class Tween {
        public enum TweenTypeEnum {
            ScaleX,
            ScaleY,
            TransX,
            TransY,
            Rotation,
            Alpha,
        }

        public enum TweenEaseEnum {
            Linear,
            EaseIn,
            EaseOut,
            Bounce,
            Elastic,
            Random,
            RandomConstant,
            Custom,
        }
        public TweenTypeEnum Type = TweenTypeEnum.Rotation;
        public TweenEaseEnum Easing = TweenEaseEnum.Random;
        [Tooltip("Only used if Easing == Custom")]
        public AnimationCurve Curve = new AnimationCurve();
        /// <summary>
        /// For non-Custom easings x is the start value and y the end value; for the random easings
        /// max(x, y) also bounds the random amplitude.
        /// </summary>
        public Vector2 TweenRange = new Vector2(1,0);

        /// <summary>
        /// True whenever Curve has no effect, which is every easing except Custom.
        /// </summary>
        public bool ShouldHideCurve()
        {
            return Easing != TweenEaseEnum.Custom;
        }

        public bool ShouldHideTweenRange()
        {
            return Easing != TweenEaseEnum.Random && Easing != TweenEaseEnum.RandomConstant;
        }
        
        /// <summary>
        /// Clamps t to 0..1 and then maps it through the chosen curve; Random falls to the default
        /// and eases linearly, and RandomConstant floors, giving 0 until t reaches 1 and then 1.
        /// </summary>
        public float GetEaseAt(float t)
        {
            t = Mathf.Clamp01(t);
            switch (Easing)
            {
                case TweenEaseEnum.Custom:
                    return Curve.Evaluate(t);
                case TweenEaseEnum.Bounce:
                    return Ease.BounceEaseOut(t, 0, 1, 1);
                case TweenEaseEnum.EaseIn:
                    return Ease.CubicEaseIn(t, 0, 1, 1);
                case TweenEaseEnum.EaseOut:
                    return Ease.CubicEaseOut(t, 0, 1, 1);
                case TweenEaseEnum.Elastic:
                    return Ease.ElasticEaseOut(t, 0, 1, 1);
                case TweenEaseEnum.RandomConstant:
                    return Mathf.Floor(t);
                case TweenEaseEnum.Linear:
                default:
                    return Ease.Linear(t, 0, 1, 1);
            }
        }

        /// <summary>
        /// Alpha tweens return at once because GetAlpha handles them; otherwise translation adds to
        /// the ref values and rotation and scale multiply into them, so tweens in a stack compose.
        /// </summary>
        public void ApplyTransformation(float t, ref Vector3 trans, ref Quaternion rot, ref Vector3 scale)
        {
            if (Type == TweenTypeEnum.Alpha)
            {
                return;
            }
            t = GetEaseAt(t);
            // Custom interpolates from 0 to 1 by the curve's value, so the curve itself is the
            // result; other easings interpolate TweenRange.x to TweenRange.y.
            float start = Easing != TweenEaseEnum.Custom ? TweenRange.x : 0f;
            float end = Easing != TweenEaseEnum.Custom ? TweenRange.y : 1f;
            // Replaces start with a random value in plus or minus max(x, y), which Random damps by
            // CircEaseIn(1-t) as t grows; end stays TweenRange.y. With RandomConstant, range (1,0)
            // and t = 0.5, the eased t is 0, so the lerp returns the random start; at t = 1 it
            // returns 0.
            if (Easing == TweenEaseEnum.Random || Easing == TweenEaseEnum.RandomConstant)
            {
                start = Easing == TweenEaseEnum.Random ? Ease.CircEaseIn(1-t, 0, 1, 1) : 1;
                start *= UnityEngine.Random.Range(-Mathf.Max(TweenRange.x,TweenRange.y), Mathf.Max(TweenRange.x, TweenRange.y));
            }
            if (Type == TweenTypeEnum.TransX)
            {
                trans.x += Mathf.LerpUnclamped(start, end, t);
            }
            else if (Type == TweenTypeEnum.TransY)
            {
                trans.y += Mathf.LerpUnclamped(start, end, t);
            }
            else if (Type == TweenTypeEnum.Rotation)
            {
                float rotAmt = Mathf.LerpUnclamped(start, end, t);
                // Slerps the angle toward identity by the eased t, so at t = 1 no rotation is
                // added whatever rotAmt is.
                rot *= Quaternion.Slerp(Quaternion.Euler(0, 0, rotAmt), Quaternion.identity, t);
            }
            else if (Type == TweenTypeEnum.ScaleX)
            {
                // Multiplies rather than adds: Linear with range (1,0) at t = 0.25 gives scale.x
                // times 0.75.
                scale.x *= Mathf.LerpUnclamped(start, end, t);
            }
            else if (Type == TweenTypeEnum.ScaleY)
            {
                scale.y *= Mathf.LerpUnclamped(start, end, t);
            }
        }

        /// <summary>
        /// Uses the same start and end logic as ApplyTransformation but does not check Type;
        /// GetAlpha passes only Alpha tweens here.
        /// </summary>
        public void ApplyAlphaCumulative(float t, ref float alpha)
        {
            t = GetEaseAt(t);
            float start = Easing != TweenEaseEnum.Custom ? TweenRange.x : 0f;
            float end = Easing != TweenEaseEnum.Custom ? TweenRange.y : 1f;
            if (Easing == TweenEaseEnum.Random || Easing == TweenEaseEnum.RandomConstant)
            {
                start = Easing == TweenEaseEnum.Random ? Ease.CircEaseIn(1 - t, 0, 1, 1) : 1;
                start *= UnityEngine.Random.Range(-Mathf.Max(TweenRange.x, TweenRange.y), Mathf.Max(TweenRange.x, TweenRange.y));
            }
            alpha += Mathf.LerpUnclamped(start, end, t);
        }

        /// <summary>
        /// Two for Type and Easing, plus one when Easing is Custom, Random or RandomConstant.
        /// </summary>
        public int GetNumVisibleProperties()
        {
            int n = 2; //Type + Easing;
            n += (Easing == TweenEaseEnum.Custom || Easing == TweenEaseEnum.Random || Easing == TweenEaseEnum.RandomConstant) ? 1 : 0;
            return n;
        }
    }

    /// <summary>
    /// Evaluated in array order, which matters for rotations because quaternion products do not
    /// commute.
    /// </summary>
    public Tween[] TweenStack = new Tween[1];

    /// <summary>
    /// With an empty stack the result is zero offset, no rotation and unit scale.
    /// </summary>
    public void GetTransformation(float t, out Vector3 trans, out Quaternion rot, out Vector3 scale)
    {
        trans = Vector3.zero;
        rot = Quaternion.identity;
        scale = Vector3.one;

        foreach (Tween tw in TweenStack)
        {
            tw.ApplyTransformation(t, ref trans, ref rot, ref scale);
        }
    }

    /// <summary>
    /// Returns the mean of the alpha tweens' results, or 1 when there are none; results of 0.2 and
    /// 0.6 give 0.4.
    /// </summary>
    public float GetAlpha(float t)
    {
        float ret = 0f;

        float divider = 0f;
        foreach (Tween tw in TweenStack)
        {
            if (tw.Type == Tween.TweenTypeEnum.Alpha)
            {
                tw.ApplyAlphaCumulative(t, ref ret);
                ++divider;
            }
        }
        return (divider <= 0f ? 1f : ret / divider);
    }

    public int GetNumVisibleProperties()
    {
        // Counts four properties in every case, one more when IsToBeat is false, and then each
        // tween's own count.
        int n = 4 + ((IsToBeat) ? 0 : 1);
        foreach (Tween t in TweenStack)
        {
            n += t.GetNumVisibleProperties();
        }
        return n;
    }
}

/// <summary>
/// Because underlay and overlay are themselves AnimDefinitions, definitions can nest.
/// </summary>
public class AnimDefinition : ScriptableObject {

    public enum FlipBookAnimStyle {
        None,
        OnBeatRandom,
        OnBeatConsecutive,
        OnBeatPingPong,
        FrameRandom,
        InTickConsecutive,
        InTickPingPong,
        TweenTimeConsecutive,
        TweenTimePingPong,
    }

    public AnimDefinition underlay;

    public FlipBookAnimStyle flipBookAnim;
    public Sprite[] sprites = new Sprite[0];

    public AnimDefinition overlay;
    public string underlayLayerOverride = string.Empty;
    public string overlayLayerOverride = string.Empty;

    public TweenDefinition[] Tweens = new TweenDefinition[] { };


}
