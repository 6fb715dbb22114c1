/*
 * Holds a tap's count and the pointer event that produced it.
 */
using System;
using NorreTo.Game;

namespace MatchSolitaire.View;

public class TappedEventArgs(int tapCount, PointerEventArgs e) : EventArgs
{
    public int TapCount { get; } = tapCount;

    public PointerEventArgs PointerEventArgs { get; } = e;   
}
