/*
 * Maps a progress value x through the easing curve chosen by the enum and returns the eased value.
 * Most curves give 0 at x=0 and 1 at x=1. Each InOut variant joins a scaled In curve on the first
 * half to a scaled Out curve on the second half, and the two meet at 0.5.
 */
namespace Gardavia;

public static class Easer
{
    /// <summary>
    /// 计算缓动曲线的数值
    /// </summary>
    /// <param name="type">效果类型</param>
    /// <param name="x">位置进展百分比0~1</param>
    /// <returns>曲线表达式</returns>
    public static float Evaluate(EaseType type, float x)
    {
        float c;
        switch (type)
        {
            // Enum values without a case fall through to the linear curve.
            default:
#pragma warning disable IDE0055 // Fix formatting
            case EaseType.Linear: c = easeLinear(x); break;

            case EaseType.InSine:   c = easeInSine(x); break;
            case EaseType.OutSine:  c = easeOutSine(x); break;
            case EaseType.InOutSine:c = easeInOutSine(x); break;

            case EaseType.InQuad: c = easeInQuad(x); break;
            case EaseType.OutQuad: c = easeOutQuad(x); break;
            case EaseType.InOutQuad: c = easeInOutQuad(x); break;

            case EaseType.InCubic: c = easeInCubic(x); break;
            case EaseType.OutCubic: c = easeOutCubic(x); break;
            case EaseType.InOutCubic: c = easeInOutCubic(x); break;

            case EaseType.InQuart: c = easeInQuart(x); break;
            case EaseType.OutQuart: c = easeOutQuart(x); break;
            case EaseType.InOutQuart: c = easeInOutQuart(x); break;

            case EaseType.InQuint: c = easeInQuint(x); break;
            case EaseType.OutQuint: c = easeOutQuint(x); break;
            case EaseType.InOutQuint: c = easeInOutQuint(x); break;

            case EaseType.InExpo: c = easeInExpo(x); break;
            case EaseType.OutExpo: c = easeOutExpo(x); break;
            case EaseType.InOutExpo: c = easeInOutExpo(x); break;

            case EaseType.InCirc: c = easeInCirc(x); break;
            case EaseType.OutCirc: c = easeOutCirc(x); break;
            case EaseType.InOutCirc: c = easeInOutCirc(x); break;

            case EaseType.InBack: c = easeInBack(x); break;
            case EaseType.OutBack: c = easeOutBack(x); break;
            case EaseType.InOutBack: c = easeInOutBack(x); break;

            case EaseType.InBounce: c = easeInBounce(x); break;
            case EaseType.OutBounce: c = easeOutBounce(x); break;
            case EaseType.InOutBounce: c = easeInOutBounce(x); break;

            case EaseType.InElastic: c = easeInElastic(x); break;
            case EaseType.OutElastic: c = easeOutElastic(x); break;
            case EaseType.InOutElastic: c = easeInOutElastic(x); break;
#pragma warning restore IDE0055 // Fix formatting
        }
        return c;
    }

    #region Easer实现算法

    private static float easeLinear(float t) { return t; }

    private static float easeInSine(float t) { return -MathF.Cos(t * MathF.PI / 2) + 1; }
    private static float easeOutSine(float t) { return MathF.Sin(t * MathF.PI / 2); }
    /// <summary>
    /// At t=0.5, cos(π/2)=0, so the result is -0.5 × (0 - 1) = 0.5.
    /// </summary>
    private static float easeInOutSine(float t) { return (-0.5f) * (MathF.Cos(MathF.PI * t) - 1); }

    private static float easeInQuad(float t) { return t * t; }
    private static float easeOutQuad(float t) { return 1 - (1 - t) * (1 - t); }
    /// <summary>
    /// For t=0.25 this gives 2 × 0.0625 = 0.125, and for t=0.75 it gives 1 - 2 × 0.0625 = 0.875,
    /// which is symmetric around 0.5.
    /// </summary>
    private static float easeInOutQuad(float t) { return t < 0.5f ? 2 * t * t : 1 - 2 * (1 - t) * (1 - t); }

    private static float easeInCubic(float t) { return t * t * t; }
    private static float easeOutCubic(float t) { return (t - 1) * (t - 1) * (t - 1) + 1; }
    /// <summary>
    /// The factor 4 (and 8 and 16 for quart and quint) is 2^(n-1), which makes each half reach
    /// exactly 0.5 at t=0.5.
    /// </summary>
    private static float easeInOutCubic(float t) { return t < 0.5f ? 4 * t * t * t : 1 + 4 * (t - 1) * (t - 1) * (t - 1); }

    private static float easeInQuart(float t) { return t * t * t * t; }
    private static float easeOutQuart(float t) { return 1 - (t - 1) * (t - 1) * (t - 1) * (t - 1); }
    private static float easeInOutQuart(float t) { return t < 0.5f ? 8 * t * t * t * t : 1 - 8 * (t - 1) * (t - 1) * (t - 1) * (t - 1); }

    private static float easeInQuint(float t) { return t * t * t * t * t; }
    private static float easeOutQuint(float t) { return (t - 1) * (t - 1) * (t - 1) * (t - 1) * (t - 1) + 1; }
    private static float easeInOutQuint(float t) { return t < 0.5f ? 16 * t * t * t * t * t : 1 + 16 * (t - 1) * (t - 1) * (t - 1) * (t - 1) * (t - 1); }

    /// <summary>
    /// t=0 is special-cased because the formula alone gives 2^-10, about 0.000977, instead of 0.
    /// </summary>
    private static float easeInExpo(float t) { return t == 0 ? 0f : MathF.Pow(2, 10 * (t - 1f)); }
    /// <summary>
    /// At t=1 the formula gives 1 - 2^-10, so the endpoint is forced to 1.
    /// </summary>
    private static float easeOutExpo(float t) { return Math.Abs(t - 1f) <= float.Epsilon ? 1f : -MathF.Pow(2, -10 * t) + 1; }
    private static float easeInOutExpo(float t) { return t == 0 ? 0f : (Math.Abs(t - 1f) <= float.Epsilon ? 1f : (t < 0.5f ? 0.5f * MathF.Pow(2, 10 * (2 * t - 1)) : 0.5f * (-MathF.Pow(2, -10 * (2 * t - 1)) + 2))); }

    /// <summary>
    /// Inputs outside 0..1 take the square root of a negative number and return NaN.
    /// </summary>
    private static float easeInCirc(float t) { return 1 - MathF.Sqrt(1 - (t * t)); }
    private static float easeOutCirc(float t) { return MathF.Sqrt(1 - (t - 1) * (t - 1)); }
    private static float easeInOutCirc(float t) { return t < 0.5f ? 0.5f * (1 - MathF.Sqrt(1 - 4 * t * t)) : 0.5f * (MathF.Sqrt(1 - 4 * (t - 1) * (t - 1)) + 1); }

    private static float easeInOutBack(float t) { return t < 0.5f ? 2 * t * t * (7.189819f * t - 2.5949094f) : (MathF.Pow(2 * t - 2, 2) * (3.5949094f * (2 * t - 2) + 2.5949094f) + 2) / 2; }
    /// <summary>
    /// At t=1 the result is 2.70158 - 1.70158 = 1. Early values dip below zero, for example t=0.5
    /// gives about 0.338 - 0.425 = -0.088.
    /// </summary>
    private static float easeInBack(float t) { return 2.70158f * t * t * t - 1.70158f * t * t; }
    private static float easeOutBack(float t) { return (t - 1) * (t - 1) * (2.70158f * (t - 1) + 1.70158f) + 1; }

    /// <summary>
    /// Mirrors the bounce curve in time and value.
    /// </summary>
    private static float easeInBounce(float t) { return 1 - easeOutBounce(1 - t); }
    private static float easeOutBounce(float t)
    {
        // Four parabolic arcs, with breaks at 1/2.75 ≈ 0.364, 2/2.75 ≈ 0.727 and 2.5/2.75 ≈ 0.909.
        if (t < 1 / 2.75f)
        {
            return 7.5625f * t * t;
        }
        else if (t < 2 / 2.75f)
        {
            t -= 1.5f / 2.75f;
            return 7.5625f * t * t + 0.75f;
        }
        else if (t < 2.5 / 2.75)
        {
            t -= 2.25f / 2.75f;
            return 7.5625f * t * t + 0.9375f;
        }
        else
        {
            // At t=1, t becomes about 0.04545, and 7.5625 × 0.002066 + 0.984375 = 1.
            t -= 2.625f / 2.75f;
            return 7.5625f * t * t + 0.984375f;
        }
    }
    private static float easeInOutBounce(float t) { return t < 0.5f ? (1 - easeOutBounce(1 - 2 * t)) / 2 : (1 + easeOutBounce(2 * t - 1)) / 2; }

    /// <summary>
    /// 2.0943951 is 2π/3, which sets the period of the oscillation; both endpoints are forced so
    /// the result is exactly 0 or 1.
    /// </summary>
    private static float easeInElastic(float t) { return t == 0 ? 0 : (Math.Abs(t - 1) <= float.Epsilon ? 1 : -(MathF.Pow(2, 10 * t - 10) * MathF.Sin((t * 10 - 10.75f) * 2.0943951023931953f))); }
    private static float easeOutElastic(float t) { return t == 0 ? 0 : (Math.Abs(t - 1) <= float.Epsilon ? 1 : (MathF.Pow(2, -10 * t) * MathF.Sin((t * 10 - 0.75f) * 2.0943951023931953f)) + 1); }
    /// <summary>
    /// 1.3962635 is 2π/4.5, a longer period that is used because each half covers the oscillation
    /// at double speed.
    /// </summary>
    private static float easeInOutElastic(float t) { return t == 0 ? 0 : Math.Abs(t - 1) <= float.Epsilon ? 1 : (t < 0.5f ? -(MathF.Pow(2, 20 * t - 10) * MathF.Sin((20 * t - 11.125f) * 1.3962635f)) / 2 : (MathF.Pow(2, -20 * t + 10) * MathF.Sin((20 * t - 11.125f) * 1.3962635f)) / 2 + 1); }

    #endregion
}
