// Stand-in for Android.Views and Android.Views.InputMethods (Mono.Android): a view tree that keeps its
// children, focus and listeners but draws nothing, the window, insets, keys and the input method manager.
using System;
using System.Collections.Generic;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    [Flags]
    public enum GravityFlags
    {
        CenterHorizontal = 0x1,
        Top = 0x30,
        Bottom = 0x50,
    }

    [Flags]
    public enum SystemUiFlags
    {
        Visible = 0,
        HideNavigation = 0x2,
        Fullscreen = 0x4,
        LayoutStable = 0x100,
        LayoutHideNavigation = 0x200,
        LayoutFullscreen = 0x400,
        ImmersiveSticky = 0x1000,
    }

    [Flags]
    public enum StatusBarVisibility
    {
        Visible = 0,
        Hidden = 1,
    }

    public enum LayoutInDisplayCutoutMode
    {
        Default = 0,
        ShortEdges = 1,
    }

    [Flags]
    public enum SoftInput
    {
        StateAlwaysHidden = 0x3,
    }

    public enum Keycode
    {
        Back = 4,
    }

    public enum FocusSearchDirection
    {
        Down = 130,
    }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(Keycode keyCode)
        {
            KeyCode = keyCode;
        }

        public Keycode KeyCode { get; }
    }

    public class View : Java.Lang.Object
    {
        private sealed class WindowTokenBinder : Java.Lang.Object, OS.IBinder
        {
        }

        private static readonly OS.IBinder _windowToken = new WindowTokenBinder();
        private IOnApplyWindowInsetsListener _applyWindowInsetsListener;
        private IOnSystemUiVisibilityChangeListener _systemUiVisibilityChangeListener;
        private StatusBarVisibility _systemUiVisibility;

        public View(Content.Context context)
        {
            Context = context;
        }

        public Content.Context Context { get; }

        public ViewGroup Parent { get; internal set; }

        public Graphics.Drawables.Drawable Background { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public ViewStates Visibility { get; set; }

        public float TranslationY { get; set; }

        public bool IsFocused { get; private set; }

        /// <summary>The view that has the focus, if any.</summary>
        public static View FocusedView { get; private set; }

        /// <summary>
        /// Every view gives the same token, attached or not; Android's getWindowToken returns null
        /// for a view that is not attached to a window.
        /// </summary>
        public OS.IBinder WindowToken => _windowToken;

        public WindowInsets RootWindowInsets => new WindowInsets();

        public StatusBarVisibility SystemUiVisibility
        {
            get => _systemUiVisibility;
            set
            {
                // The listener is called at once and only when the value differs; Android calls it
                // later, once the system bars have actually changed.
                bool changed = _systemUiVisibility != value;
                _systemUiVisibility = value;
                if (changed)
                {
                    _systemUiVisibilityChangeListener?.OnSystemUiVisibilityChange(value);
                }
            }
        }

        public void SetBackgroundColor(Graphics.Color color)
        {
            // The color is ignored and an empty Drawable is set; Android sets a ColorDrawable of
            // that color.
            Background = new Graphics.Drawables.Drawable(0);
        }

        public void SetOnApplyWindowInsetsListener(IOnApplyWindowInsetsListener listener)
        {
            _applyWindowInsetsListener = listener;
        }

        public void SetOnSystemUiVisibilityChangeListener(IOnSystemUiVisibilityChangeListener listener)
        {
            _systemUiVisibilityChangeListener = listener;
        }

        /// <summary>Hands the window insets to the listener, as Android does when the view is laid out.</summary>
        public WindowInsets DispatchApplyWindowInsets(WindowInsets insets) =>
            _applyWindowInsetsListener != null ? _applyWindowInsetsListener.OnApplyWindowInsets(this, insets) : insets;

        public void RequestLayout()
        {
        }

        /// <summary>
        /// Always returns true, and FocusedView is one static slot for all windows; Android returns
        /// false for a view that cannot take focus and tracks focus per view tree.
        /// </summary>
        public bool RequestFocus()
        {
            if (!IsFocused)
            {
                View previous = FocusedView;
                FocusedView = this;
                IsFocused = true;
                previous?.ClearFocus();
                OnFocusChanged(true, FocusSearchDirection.Down, null);
            }
            return true;
        }

        public void ClearFocus()
        {
            if (IsFocused)
            {
                IsFocused = false;
                if (FocusedView == this)
                {
                    FocusedView = null;
                }
                OnFocusChanged(false, FocusSearchDirection.Down, null);
            }
        }

        protected virtual void OnFocusChanged(bool gainFocus, FocusSearchDirection direction, Graphics.Rect previouslyFocusedRect)
        {
        }

        public virtual bool OnKeyPreIme(Keycode keyCode, KeyEvent e) => false;

        protected virtual void OnDetachedFromWindow()
        {
        }

        internal void DetachFromWindow()
        {
            ClearFocus();
            OnDetachedFromWindow();
        }

        public interface IOnApplyWindowInsetsListener
        {
            WindowInsets OnApplyWindowInsets(View v, WindowInsets insets);
        }

        public interface IOnSystemUiVisibilityChangeListener
        {
            void OnSystemUiVisibilityChange(StatusBarVisibility visibility);
        }
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new();

        public ViewGroup(Content.Context context) : base(context)
        {
        }

        public IReadOnlyList<View> Children => _children;

        /// <summary>
        /// A child without layout params is added with null ones; Android's addView asks
        /// generateDefaultLayoutParams for a default set instead.
        /// </summary>
        public void AddView(View child) => AddView(child, -1, child?.LayoutParameters);

        public void AddView(View child, LayoutParams layoutParams) => AddView(child, -1, layoutParams);

        public void AddView(View child, int index, LayoutParams layoutParams)
        {
            ArgumentNullException.ThrowIfNull(child);
            if (child.Parent != null)
            {
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            }
            child.Parent = this;
            child.LayoutParameters = layoutParams;
            if (index < 0 || index > _children.Count)
            {
                _children.Add(child);
            }
            else
            {
                _children.Insert(index, child);
            }
        }

        public void RemoveView(View view)
        {
            if (view != null && _children.Remove(view))
            {
                view.Parent = null;
                // Only this view is detached: children of a removed group get neither ClearFocus
                // nor OnDetachedFromWindow, whereas Android detaches the whole subtree.
                view.DetachFromWindow();
            }
        }

        public void RemoveAllViews()
        {
            foreach (View child in _children.ToArray())
            {
                RemoveView(child);
            }
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; private set; }
            public int TopMargin { get; private set; }
            public int RightMargin { get; private set; }
            public int BottomMargin { get; private set; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left;
                TopMargin = top;
                RightMargin = right;
                BottomMargin = bottom;
            }
        }
    }

    public class Window : Java.Lang.Object
    {
        public ViewGroup DecorView { get; } = new ViewGroup(App.Application.Context);

        public WindowManagerLayoutParams Attributes { get; } = new WindowManagerLayoutParams();
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }

        public LayoutInDisplayCutoutMode LayoutInDisplayCutoutMode { get; set; }
    }

    /// <summary>A desktop window has no cutout.</summary>
    public class WindowInsets : Java.Lang.Object
    {
        public DisplayCutout DisplayCutout => null;
    }

    public class DisplayCutout : Java.Lang.Object
    {
        public int SafeInsetLeft { get; }
        public int SafeInsetTop { get; }
        public int SafeInsetRight { get; }
        public int SafeInsetBottom { get; }
    }
}

namespace Android.Views.InputMethods
{
    public enum ShowFlags
    {
        Implicit = 1,
    }

    public enum HideSoftInputFlags
    {
        None = 0,
    }

    [Flags]
    public enum ImeAction
    {
        Done = 6,
    }

    /// <summary>A desktop has a hardware keyboard; showing and hiding the soft keyboard changes nothing.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool ShowSoftInput(View view, ShowFlags flags) => true;

        public bool HideSoftInputFromWindow(OS.IBinder windowToken, HideSoftInputFlags flags) => true;
    }
}
