/*
 * Delegate that starts an animation and receives the action to run when it completes.
 */
using System;

namespace MatchSolitaire.View
{
    public delegate void AnimationAction(Action completionAction);
}
