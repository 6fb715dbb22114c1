namespace NorreTo.Game;

using System;

/// <summary>
///   Provides linear easing that simply returns the normalized time.
/// </summary>
/// <remarks>
///   This is primarily used to mock a lambda interpolation function.
/// </remarks>
public sealed class LinearEase : EasingFunctionBase
{
    /// <summary>
    ///   Initializes a new instance of the <see cref="LinearEase"/> class.
    /// </summary>
    public LinearEase()
        : base(EasingMode.None)
    {
    }

    /// <inheritdoc />
    protected override float EaseInCore(float normalizedTime)
    {
        return normalizedTime;
    }
}

/// <summary>
///   Easing function that implements squaring.
/// </summary>
public class SquareEase : EasingFunctionBase
{
    /// <summary>
    ///   Initializes a new instance of the <see cref="SquareEase"/> class.
    /// </summary>
    /// <param name="easingMode">
    ///   A value of <see cref="EasingMode" /> that determines how the function is applied.
    /// </param>
    public SquareEase(EasingMode easingMode = EasingMode.EaseOut)
        : base(easingMode)
    {
    }

    /// <inheritdoc />
    protected override float EaseInCore(float normalizedTime)
    {
        return normalizedTime * normalizedTime;
    }
}

/// <summary>
///   Easing function that implements cubing.
/// </summary>
public class CubicEase : EasingFunctionBase
{
    /// <summary>
    ///   Initializes a new instance of the <see cref="CubicEase" /> class.
    /// </summary>
    /// <param name="easingMode">
    ///   A value of <see cref="EasingMode" /> that determines how the function is applied.
    /// </param>
    public CubicEase(EasingMode easingMode = EasingMode.EaseOut)
        : base(easingMode)
    {
    }

    /// <inheritdoc />
    protected override float EaseInCore(float normalizedTime)
    {
        return normalizedTime * normalizedTime * normalizedTime;
    }
}

/// <summary>
///   Easing function that creates an spring-like oscillation effect.
/// </summary>
public class ElasticEase : EasingFunctionBase
{
    /// <summary>
    ///   Initializes a new instance of the <see cref="ElasticEase"/> class.
    /// </summary>
    /// <param name="easingMode">
    ///   A value of <see cref="EasingMode" /> that determines how the function is applied.
    /// </param>
    public ElasticEase(EasingMode easingMode = EasingMode.EaseOut)
        : base(easingMode)
    {
        Oscillations = 3f;
        Springiness = 3f;
    }

    /// <summary>
    ///   Gets or sets the number of times to oscillate.
    /// </summary>
    public float Oscillations { get; set; }

    /// <summary>
    ///   Gets or sets the springiness of the oscillation.
    /// </summary>
    public float Springiness { get; set; }

    /// <inheritdoc />
    protected override float EaseInCore(float normalizedTime)
    {
        // Negative oscillation counts are clamped to zero, leaving a quarter sine wave that only
        // decays.
        var oscillations = Math.Max(Oscillations, 0f);

        float sinePattern;

        // Springiness within about ±float.Epsilon would make the exponential denominator e^s - 1
        // almost zero, so the envelope becomes linear instead.
        if (Springiness >= -1E-45f && Springiness <= float.Epsilon)
        {
            sinePattern = normalizedTime;
        }
        else
        {
            sinePattern = (float)((Math.Pow(Math.E, Springiness * normalizedTime) - 1) / (Math.Pow(Math.E, Springiness) - 1));
        }

        // The +π/2 phase makes the sine equal 1 at t = 0, and the envelope is 0 at t = 0 and 1 at
        // t = 1. With 3 oscillations, t = 1 gives sin(6.5π) = 1, so the curve ends at 1.
        return sinePattern * (float)Math.Sin(normalizedTime * ((6.283185307179586 * oscillations) + (Math.PI / 2.0)));
    }
}

/// <summary>
///   Easing function that uses exponentials in its formula.
/// </summary>
public class ExponentialEase : EasingFunctionBase
{
    /// <summary>
    ///   Initializes a new instance of the <see cref="ExponentialEase"/> class.
    /// </summary>
    /// <param name="easingMode">
    ///   A value of <see cref="EasingMode" /> that determines how the function is applied.
    /// </param>
    public ExponentialEase(float exponent = 2f, EasingMode easingMode = EasingMode.EaseOut)
        : base(easingMode)
    {
        Exponent = exponent;
    }

    /// <summary>
    ///   Gets or sets the exponent.
    /// </summary>
    public float Exponent { get; set; }

    /// <inheritdoc />
    protected override float EaseInCore(float normalizedTime)
    {
        // An exponent near zero would divide by e^0 - 1 = 0, so that case falls back to linear.
        if (Exponent >= -1E-45f && Exponent <= float.Epsilon)
        {
            return normalizedTime;
        }

        // This is normalized to 0 at t = 0 and 1 at t = 1; with exponent 2, t = 0.5 gives (e -
        // 1)/(e² - 1) ≈ 0.269.
        return (float)((Math.Pow(Math.E, Exponent * normalizedTime) - 1) / (Math.Pow(Math.E, Exponent) - 1));
    }
}

/// <summary>
///   Easing function that implements the back-function as a cubic easing function.
/// </summary>
public class BackEase : EasingFunctionBase
{
    /// <summary>
    ///   Initializes a new instance of the <see cref="BackEase" /> class.
    /// </summary>
    /// <param name="easingMode">
    ///   A value of <see cref="EasingMode" /> that determines how the function is applied.
    /// </param>
    public BackEase(EasingMode easingMode = EasingMode.EaseOut)
        : base(easingMode)
    {
    }

    /// <inheritdoc />
    protected override float EaseInCore(float normalizedTime)
    {
        // t²((1.70158 + 1)t - 1.70158) is negative for small t, giving the overshoot below zero,
        // and equals 1 at t = 1.
        return normalizedTime * normalizedTime * (((1.70158f + 1f) * normalizedTime) - 1.70158f);
    }
}
