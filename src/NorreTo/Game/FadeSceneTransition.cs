namespace NorreTo.Game;

using System;

using Microsoft.Xna.Framework;

/// <summary>
///   The fade scene transition can be used to hide or display a scene.
/// </summary>
public class FadeSceneTransition : SceneTransition
{
    /// <summary>
    /// Animates from 0 to 1; this value becomes the incoming scene's opacity, and its complement
    /// the outgoing scene's.
    /// </summary>
    private FloatAnimation _opacityAnimation;
    private bool _fadeIn;
    private bool _fadeOut;

    /// <summary>
    ///   Initializes a new instance of the <see cref="FadeSceneTransition"/> class.
    /// </summary>
    public FadeSceneTransition(bool fadeIn = true, bool fadeOut = true)
    {
        _fadeIn = fadeIn;
        _fadeOut = fadeOut;
        // The object initializer runs after the constructor, so the ease that takes effect is
        // EaseIn, not the EaseOut passed to the constructor.
        _opacityAnimation = new FloatAnimation(new CubicEase(EasingMode.EaseOut) { EasingMode = EasingMode.EaseIn });
        Duration = TimeSpan.FromMilliseconds(350);
    }

    /// <summary>
    ///   Gets or sets the duration of the transition.
    /// </summary>
    /// <value>
    ///   <see cref="Duration" /> with a default value representing 350 milliseconds.
    /// </value>
    public TimeSpan Duration { get; set; }

    /// <inheritdoc />
    protected override void OnStart()
    {
        if ((TransitionMode == SceneTransitionMode.To && _fadeIn) ||
            (TransitionMode == SceneTransitionMode.Back && _fadeOut))
        {
            // Starts with no delay and calls Complete when the animation finishes, which triggers
            // OnComplete below.
            _opacityAnimation.Start(0f,
                                    1f,
                                    TimeSpan.Zero,
                                    Duration,
                                    () => Complete(),
                                    null);
        }
        else
        {
            // Since the transition is a "pass-through", we can complete
            // the transition here for immediate processing.
            Complete();
        }
    }

    /// <inheritdoc />
    protected override void Update(GameTime gameTime)
    {
        if (_opacityAnimation.IsRunning)
        {
            _opacityAnimation.Update(gameTime);

            // Adjust the opacity of the scenes accordingly
            SceneIn.Opacity = _opacityAnimation.Value;
            // SceneOut can be null, for example on the first scene, so only SceneIn is faded then.
            if (SceneOut is not null)
            {
                SceneOut.Opacity = 1f - _opacityAnimation.Value;
            }
        }
    }

    /// <inheritdoc />
    protected override void OnComplete()
    {
        // Stopped first so that Update no longer writes partial opacities after the final reset.
        _opacityAnimation.Stop();

        // Reset the opacity to full
        if (SceneOut is not null)
        {
            // Both scenes are reset to full opacity so that a reused or returning scene does not
            // stay faded.
            SceneOut.Opacity = 1f;
        }

        if (SceneIn is not null)
        {
            SceneIn.Opacity = 1f;
        }
    }
}
