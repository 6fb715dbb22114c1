/*
 * Stacks child controls vertically. AddChild records each control's margin, and its size and
 * origin as they are at that moment; AddPadding adds an entry with no control that only adds
 * vertical space. Measure stretches entries recorded with width -1 to the panel width, re-measures
 * those recorded with height -1, and sums the heights, which AutoSize applies. Arrange then places
 * the visible controls top to bottom. Hidden controls take no space, but padding entries always
 * do.
 */
using System;
using System.Collections.Generic;
using NorreTo.Game;
using Microsoft.Xna.Framework;

namespace MatchSolitaire.View;

//--------------------------------------------------------------------------
public class StackLayout : Control
{

    //--------------------------------------------------------------------------
    public StackLayout()
    {
        HitTestVisible = true;

        _layoutItems = [];
    }

    //--------------------------------------------------------------------------
    public IEnumerable<Control> Children
    {
        // Padding entries have no control and are skipped.
        get
        {
            foreach (var layoutItem in _layoutItems)
            {
                if (layoutItem.Control != null)
                {
                    yield return layoutItem.Control;
                }
            }
        }
    }

    public bool AutoSize;

    #region Layout

    List<LayoutItem> _layoutItems;

    //--------------------------------------------------------------------------
    public override void AddChild(Control control)
    {
        AddChild(control, Thickness.None);
    }

    //--------------------------------------------------------------------------
    public virtual void AddChild(Control control, Thickness margin)
    {
        if (control == null)
        {
            throw new ArgumentNullException(nameof(control));
        }

        // Size and origin are captured now; changing the control later does not change the -1
        // checks or the horizontal placement.
        var layoutParameters = new LayoutParameters
        {
            Margin = margin,
            Size = control.Size,
            Origin = control.Origin,
        };

        var layoutItem = new LayoutItem(control, layoutParameters);

        _layoutItems.Add(layoutItem);
        
        // The control is also added to the base control's children.
        base.AddChild(control);
    }

    //--------------------------------------------------------------------------
    public virtual void AddPadding(int padding)
    {
        // Padding is stored as a margin, and Measure and Arrange advance by its Vertical value.
        var layoutParameters = new LayoutParameters
        {
            Margin = new Thickness(0, padding, 0, 0),
        };
        var layoutItem = new LayoutItem(null, layoutParameters);
        _layoutItems.Add(layoutItem);
    }
    #endregion Layout

    #region Layout LayoutParameters
    class LayoutParameters
    {
        public Thickness Margin;
        public Size Size;
        public Origin Origin;
    }
    /// <summary>
    /// A struct, so foreach copies it, but Control is a reference and size changes still reach the
    /// control.
    /// </summary>
    struct LayoutItem(Control? control, LayoutParameters layoutParameters)
    {
        internal Control? Control = control;
        internal LayoutParameters LayoutParameters = layoutParameters;
    }
    #endregion

    #region Measure

    #region Measure - StackLayout
    //--------------------------------------------------------------------------
    public override void Measure()
    {
        base.Measure();

        var parentWidth = RenderBounds.Width;
        var totalHeight = 0f;

        foreach (var layoutItem in _layoutItems)
        {
            if (layoutItem.Control == null)
            {
                totalHeight += layoutItem.LayoutParameters.Margin.Vertical;
            }
            else if (layoutItem.Control.Visible)
            {
                // A recorded width of -1 stretches the control to the panel width.
                if (layoutItem.LayoutParameters.Size.Width == -1)
                {
                    layoutItem.Control.Size = new Size(parentWidth, layoutItem.Control.Size.Height);
                }

                if (layoutItem.LayoutParameters.Size.Height == -1)
                {
                    layoutItem.Control.Measure();
                }

                totalHeight += layoutItem.Control.Size.Height + layoutItem.LayoutParameters.Margin.Vertical;
            }
        }

        if (AutoSize)
        {
            // Only the height changes, truncated to int; the width stays as set.
            Size = new Size(Size.Width, (int)totalHeight);
        }
    }
    #endregion Measure - StackLayout

    #endregion Measure

    #region Arrange

    #region Arrange - StackLayout
    //--------------------------------------------------------------------------
    public override void Arrange()
    {
        base.Arrange();

        var bounds = RenderBounds;
        var panelWidth = bounds.Width;

        var position = new Vector2(bounds.X, bounds.Y);

        foreach (var layoutItem in _layoutItems)
        {
            
            if (layoutItem.Control == null)
            {
                position.Y += layoutItem.LayoutParameters.Margin.Vertical;
            }
            else if (layoutItem.Control.Visible)
            {
                // A recorded origin X of 0.5 puts the control halfway across: a panel at x 100 and
                // 300 wide gives x 250.
                float x = position.X + layoutItem.LayoutParameters.Margin.Left + (layoutItem.LayoutParameters.Origin.X * panelWidth);
                float y = position.Y + layoutItem.LayoutParameters.Margin.Top;

                layoutItem.Control.Position = new Vector2(x, y);

                // The next item starts below this one's bottom margin: y 10, top 4, height 30,
                // bottom 6 gives 50.
                y += layoutItem.Control.Size.Height + layoutItem.LayoutParameters.Margin.Bottom;

                position.Y = y;
            }
        }
    }
    #endregion Arrange - StackLayout

    #endregion Arrange
}
