namespace NorreTo.Game;

/// <summary>
///   Provides a base class for <see cref="IEasingFunction" />.
/// </summary>
public abstract class EasingFunctionBase : IEasingFunction
{
    /// <summary>
    ///   Initializes a new instance of the <see cref="EasingFunctionBase"/> class.
    /// </summary>
    /// <param name="easingMode">
    ///   A value of <see cref="EasingMode" /> that determines how the function is applied.
    /// </param>
    protected EasingFunctionBase(EasingMode easingMode)
    {
        EasingMode = easingMode;
    }

    /// <inheritdoc />
    public float Ease(float normalizedTime)
    {
        // Each mode is built from the single EaseInCore curve, so subclasses only define the
        // ease-in shape.
        switch (EasingMode)
        {
            case EasingMode.None:
            {
                return normalizedTime;
            }

            case EasingMode.EaseIn:
            {
                return EaseInCore(normalizedTime);
            }

            case EasingMode.EaseOut:
            {
                // Mirrors the curve through the point (0.5, 0.5): for a square curve at t = 0.25
                // this gives 1 - 0.75² = 0.4375.
                return 1f - EaseInCore(1f - normalizedTime);
            }

            case EasingMode.EaseInOut:
            {
                // The first half plays ease-in on time scaled to 0..1 and halved in height; the
                // second half plays the mirrored curve raised by 0.5, so both halves meet at 0.5
                // when t = 0.5.
                if (normalizedTime < 0.5f)
                {
                    return EaseInCore(normalizedTime * 2f) / 2f;
                }

                return ((1f - EaseInCore(2f - normalizedTime * 2f)) / 2f) + 0.5f;
            }

            case EasingMode.EaseOutIn:
            {
                if (normalizedTime < 0.5f)
                {
                    // Ease-out over the first half: at t = 0 it gives 0.5 * (1 - EaseInCore(1)),
                    // which is 0 when the curve ends at 1.
                    return 0.5f * (1f - EaseInCore((1f - normalizedTime * 2f)));
                }

                return (0.5f * EaseInCore((normalizedTime * 2f - 1f))) + 0.5f;
            }

            default:
            {
                // An unknown mode falls back to linear instead of throwing.
                return normalizedTime;
            }
        }
    }

    /// <inheritdoc />
    public EasingMode EasingMode { get; set; }

    /// <summary>
    ///   Core ease function used for easing-in a value.
    /// </summary>
    protected abstract float EaseInCore(float normalizedTime);
}
