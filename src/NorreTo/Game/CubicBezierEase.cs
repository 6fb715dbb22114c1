namespace NorreTo.Game;

using System;

/// <summary>
///   CubicBezierEase is an <see cref="IEasingFunction" /> that closely approximates a single iteration of a CSS easing
///   (`cubic-bezier()` function).
/// </summary>
/// <remarks>
///   This class is based on a C# port of the WebKit source, referenced in the <see name="UnitBezier" /> source, which uses
///   floats. For more information, see the original WebKit C++ source code.
/// </remarks>
public class CubicBezierEase : EasingFunctionBase
{
    /// <summary>
    ///   Iterations of the Newton-Raphson algorithm. It's unclear if there's a limit to the number of repetitions a browser
    ///   performs.
    /// </summary>
    private const int NEWTON_ITERATIONS = 4;

    /// <summary>
    ///   Minimum slope for the cubic segment. Used to terminate iterations.
    /// </summary>
    private const float NEWTON_MIN_SLOPE = 0.001f;

    /// <summary>
    ///   Precision of the subdivision. It's unclear what the minimum/maximum values allowed or used by browsers are.
    /// </summary>
    private const float SUBDIVISION_PRECISION = 0.0000001f;

    /// <summary>
    ///   Maximum number of iterations of the subdivision algorithm. It's unclear if there's a limit to the number of
    ///   repetitions a browser performs.
    /// </summary>
    private const float SUBDIVISION_MAX_ITERATIONS = 10f;

    /// <summary>
    ///   Size of the sample table. This must match what's in <see cref="mSampleValues" />,
    /// </summary>
    private const int kSplineTableSize = 11;

    /// <summary>
    ///   The sample delta between entries in the table. Calculated from kSplineTableSize.
    /// </summary>
    private const float kSampleStepSize = 0.1f;

    /// <summary>
    ///   Control point set in the constructor.
    /// </summary>
    private readonly float mX1;

    /// <summary>
    ///   Control point set in the constructor.
    /// </summary>
    private readonly float mY1;

    /// <summary>
    ///   Control point set in the constructor.
    /// </summary>
    private readonly float mX2;

    /// <summary>
    ///   Control point set in the constructor.
    /// </summary>
    private readonly float mY2;

    /// <summary>
    ///   Lookup table elements.
    /// </summary>
    private readonly float[] mSampleValues = new float[kSplineTableSize];

    /// <summary>
    ///   Initializes a new instance of the <see cref="CubicBezierEase" /> class.
    /// </summary>
    /// <param name="aX1">Cubic Bezier x1 coordinate.</param>
    /// <param name="aY1">Cubic Bezier y1 coordinate.</param>
    /// <param name="aX2">Cubic Bezier x2 coordinate.</param>
    /// <param name="aY2">Cubic Bezier y2 coordinate.</param>
    /// <param name="easingMode">
    ///   A value of <see cref="EasingMode" /> that determines how the function is applied.
    /// </param>
    public CubicBezierEase(float aX1, float aY1, float aX2, float aY2, EasingMode easingMode)
        : base(easingMode)
    {
        // The control points are fixed at construction; the sample table depends on mX1 and mX2,
        // so they must not change afterwards.
        mX1 = aX1;
        mY1 = aY1;
        mX2 = aX2;
        mY2 = aY2;

        // If this is a linear gradient, then don't bother doing any
        // set-up.
        if (mX1 != mY1 || mX2 != mY2)
        {
            // When no table is built, mSampleValues stays all zero; EaseInCore must then take its
            // linear shortcut before GetTForX reads the table.
            CalcSampleValues();
        }
    }

    /// <inheritdoc />
    protected override float EaseInCore(float normalizedTime)
    {
        // If this is a linear gradient, then just return x
        if (mX1 == mY1 && mX2 == mY2)
        {
            return normalizedTime;
        }

        return CalcBezier(GetTForX(normalizedTime), mY1, mY2);
    }

    // x of the polynomial (aA1 * t^3) + (aA2 * t^2) + (1.0 - 3.0 * aA2 + 3.0 * aA1) * t
    private static float A(float aA1, float aA2)
    {
        return 1f - 3f * aA2 + 3f * aA1;
    }

    // x of the polynomial 3*(1.0 - 3.0 * aA2 + 3.0 * aA1) * t^2 + 2.0 * (3.0 * aA2 - 6.0 * aA1) * t + (3.0 * aA1)
    private static float B(float aA1, float aA2)
    {
        return 3f * aA2 - 6f * aA1;
    }

    // x of the polynomial: 3.0 * aA1 * t
    private static float C(float aA1)
    {
        return 3f * aA1;
    }

    // Returns x(t) given t, mX1, and mX2, or y(t) given t, mY1, and mY2.
    private static float CalcBezier(float aT, float aA1, float aA2)
    {
        // Horner form of the cubic Bézier with end points at 0 and 1: ((A·t + B)·t + C)·t.
        return ((A(aA1, aA2) * aT + B(aA1, aA2)) * aT + C(aA1)) * aT;
    }

    // Returns dx/dt given t, mX1, and mX2, or dy/dt given t, mY1, and mY2.
    private static float GetSlope(float aT, float aA1, float aA2)
    {
        return 3f * A(aA1, aA2) * aT * aT + 2f * B(aA1, aA2) * aT + C(aA1);
    }

    /// <summary>
    /// Bisects the interval [aA, aB] on t until x(t) is within SUBDIVISION_PRECISION of aX or 10
    /// steps have run. This assumes x(t) increases across the interval.
    /// </summary>
    private static float BinarySubdivide(float aX, float aA, float aB, float mX1, float mX2)
    {
        float currentX;
        float currentT;
        uint i = 0;

        do
        {
            currentT = aA + (aB - aA) / 2f;
            currentX = CalcBezier(currentT, mX1, mX2) - aX;
            if (currentX > 0.0)
            {
                aB = currentT;
            }
            else
            {
                aA = currentT;
            }
        }
        while (Math.Abs(currentX) > SUBDIVISION_PRECISION && ++i < SUBDIVISION_MAX_ITERATIONS);

        return currentT;
    }

    private static float NewtonRaphsonIterate(float aX, float aGuessT, float mX1, float mX2)
    {
        for (int i = 0; i < NEWTON_ITERATIONS; ++i)
        {
            var currentSlope = GetSlope(aGuessT, mX1, mX2);
            // A flat tangent would divide by zero, so the current guess is returned as is.
            if (currentSlope == 0.0)
            {
                return aGuessT;
            }

            var currentX = CalcBezier(aGuessT, mX1, mX2) - aX;
            aGuessT -= currentX / currentSlope;
        }

        return aGuessT;
    }

    // Precomputes the table.
    private void CalcSampleValues()
    {
        for (var i = 0; i < kSplineTableSize; ++i)
        {
            // Samples x(t) at t = 0, 0.1, …, 1.0. Eleven entries cover both ends, which is why
            // kSampleStepSize is 1/(kSplineTableSize - 1).
            mSampleValues[i] = CalcBezier(i * kSampleStepSize, mX1, mX2);
        }
    }

    // Find an approximate t given an x value by looking it up in the lookup table, then update using Newton-Raphson or
    // subdivision if available.
    private float GetTForX(float aX)
    {
        // Handle corner cases here once instead of in every iteration.
        if (aX == 1.0f)
        {
            return 1.0f;
        }

        // Note that even if aX were 0, this generic path would call
        // NewtonRaphsonIterate or BinarySubdivide unnecessarily.

        var intervalStart = 0.0f;
        var currentSample = 1;
        const int lastSample = kSplineTableSize - 1;

        // Walks to the first sample greater than aX, stopping at the last index so that
        // currentSample + 1 below stays inside the table.
        for (; currentSample != lastSample && mSampleValues[currentSample] <= aX; ++currentSample)
        {
            intervalStart += kSampleStepSize;
        }

        --currentSample; // t now lies between the current sample and the previous one

        // Interpolate to provide an initial guess for t based on the current sample.
        var dist = (aX - mSampleValues[currentSample]) / (mSampleValues[currentSample + 1] - mSampleValues[currentSample]);
        // Linear interpolation inside the 0.1-wide interval. For example, if aX lies 40% of the
        // way between samples 3 and 4, the guess is 0.3 + 0.4·0.1 = 0.34.
        var guessForT = intervalStart + dist * kSampleStepSize;

        var initialSlope = GetSlope(guessForT, mX1, mX2);
        // Newton's method is used only where the curve is steep enough to converge. Shallower
        // slopes use bisection, and an exactly flat slope returns the interpolated guess.
        if (initialSlope >= NEWTON_MIN_SLOPE)
        {
            return NewtonRaphsonIterate(aX, guessForT, mX1, mX2);
        }
        else
        {
            return initialSlope != 0.0f ? BinarySubdivide(aX, intervalStart, intervalStart + kSampleStepSize, mX1, mX2) : guessForT;
        }
    }
}
