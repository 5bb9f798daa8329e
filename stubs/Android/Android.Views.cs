// Stand-in for the Android host (Mono.Android), namespace Android.Views: the view tree (views keep their
// properties, parent and children; Layout sets their frame and calls OnSizeChanged/OnLayout; Draw calls
// OnDraw and draws the children), windows with a decor view that holds the content frame, and the event,
// menu and flag types the Android projects use, and touches given to a view's Touch listeners.
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;

namespace Android.Views
{
    public interface IViewParent
    {
    }

    public class View : Java.Lang.Object
    {
        private LayerType layerType;

        public View(Context context)
        {
            Context = context;
        }

        public Context Context { get; }

        /// <summary>
        /// With a null context this falls back to the application's resources, while Android's View
        /// keeps no resources then and gives null.
        /// </summary>
        public Resources Resources => (Context ?? Android.App.Application.Context).Resources;

        /// <summary>
        /// Starts at 0, not Android's NO_ID (-1), and FindViewTraversal matches any id, so
        /// FindViewById(0) returns the first view never given an id, where Android finds none.
        /// </summary>
        public int Id { get; set; }

        public IViewParent Parent { get; internal set; }

        public string ContentDescription { get; set; }

        public float Elevation { get; set; }

        public float Alpha { get; set; } = 1f;

        public ViewStates Visibility { get; set; }

        public bool Enabled { get; set; } = true;

        public Drawable Background { get; set; }

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public int ScrollX { get; set; }

        public int ScrollY { get; set; }

        public int PaddingLeft { get; private set; }

        public int PaddingTop { get; private set; }

        public int PaddingRight { get; private set; }

        public int PaddingBottom { get; private set; }

        public int MinimumHeight { get; private set; }

        public GravityFlags ForegroundGravity { get; private set; }

        public bool IsFocused { get; private set; }

        public int Left { get; private set; }

        public int Top { get; private set; }

        public int Right { get; private set; }

        public int Bottom { get; private set; }

        public int Width => Right - Left;

        public int Height => Bottom - Top;

        /// <summary>
        /// The token of the window the view is attached to, or null when it is in none.
        /// </summary>
        public IBinder WindowToken
        {
            get
            {
                View view = this;
                while (view.Parent is View parent)
                    view = parent;
                return (view as Window.DecorFrame)?.Token;
            }
        }

        public event EventHandler Click;

        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public event EventHandler<TouchEventArgs> Touch;

        public void SetBackground(Drawable background)
        {
            Background = background;
        }

        public void SetBackgroundColor(Color color)
        {
            Background = new ColorDrawable(color);
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left;
            PaddingTop = top;
            PaddingRight = right;
            PaddingBottom = bottom;
        }

        public void SetMinimumHeight(int minHeight)
        {
            MinimumHeight = minHeight;
        }

        public void SetForegroundGravity(GravityFlags gravity)
        {
            ForegroundGravity = gravity;
        }

        /// <summary>
        /// Only the type is kept; the paint is ignored and nothing is drawn on a layer.
        /// </summary>
        public void SetLayerType(LayerType layerType, Paint paint)
        {
            this.layerType = layerType;
        }

        public void ScrollBy(int x, int y)
        {
            ScrollX += x;
            ScrollY += y;
        }

        /// <summary>
        /// Raises Click, as a tap does; false when nobody listens.
        /// </summary>
        public virtual bool PerformClick()
        {
            var handler = Click;
            handler?.Invoke(this, EventArgs.Empty);
            return handler != null;
        }

        /// <summary>
        /// Gives a touch to the view's Touch listeners; true when one handled it (as a listener
        /// does unless it says otherwise).
        /// </summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            var handler = Touch;
            if (handler == null)
                return false;
            var args = new TouchEventArgs(true, e);
            handler(this, args);
            return args.Handled;
        }

        /// <summary>
        /// Always succeeds and leaves any other view focused; Android refuses a view that is not
        /// focusable, visible and enabled, and takes focus from the previous one.
        /// </summary>
        public bool RequestFocus()
        {
            SetFocused(true);
            return true;
        }

        public void ClearFocus()
        {
            SetFocused(false);
        }

        public void CancelPendingInputEvents()
        {
        }

        /// <summary>
        /// Like RequestLayout below, this is empty: no draw or layout pass is scheduled, so Draw
        /// and Layout run only when called.
        /// </summary>
        public void Invalidate()
        {
        }

        public void RequestLayout()
        {
        }

        /// <summary>
        /// Sets the view's frame in its parent; a new size calls OnSizeChanged, then OnLayout runs.
        /// </summary>
        public void Layout(int l, int t, int r, int b)
        {
            int oldWidth = Width, oldHeight = Height;
            var changed = l != Left || t != Top || r != Right || b != Bottom;
            Left = l;
            Top = t;
            Right = r;
            Bottom = b;
            if (Width != oldWidth || Height != oldHeight)
                OnSizeChanged(Width, Height, oldWidth, oldHeight);
            OnLayout(changed, l, t, r, b);
        }

        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom)
        {
        }

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh)
        {
        }

        /// <summary>
        /// Only OnDraw and the children run: the background, alpha, scroll offset and foreground
        /// are neither drawn nor applied, as Android's draw does.
        /// </summary>
        public void Draw(Canvas canvas)
        {
            OnDraw(canvas);
            DispatchDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas)
        {
        }

        protected virtual void DispatchDraw(Canvas canvas)
        {
        }

        public T FindViewById<T>(int id) where T : View
        {
            return FindViewTraversal(id) as T;
        }

        internal virtual View FindViewTraversal(int id)
        {
            return Id == id ? this : null;
        }

        private void SetFocused(bool focused)
        {
            if (IsFocused == focused)
                return;
            IsFocused = focused;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(focused));
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus)
            {
                HasFocus = hasFocus;
            }

            public bool HasFocus { get; }
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e)
            {
                Handled = handled;
                Event = e;
            }

            public bool Handled { get; set; }

            public MotionEvent Event { get; }
        }
    }

    public abstract class ViewGroup : View, IViewParent
    {
        private readonly List<View> children = new List<View>();

        protected ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => children.Count;

        public View GetChildAt(int index)
        {
            return index >= 0 && index < children.Count ? children[index] : null;
        }

        public virtual void AddView(View child)
        {
            AddView(child, -1);
        }

        /// <summary>
        /// A view has one parent: adding one that already has a parent throws, as on Android.
        /// </summary>
        public virtual void AddView(View child, int index)
        {
            if (child == null)
                throw new ArgumentNullException(nameof(child));
            if (child.Parent != null)
                throw new InvalidOperationException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            // A negative index or one past the end appends; Android also appends for a negative
            // index but throws IndexOutOfBoundsException past the end.
            if (index < 0 || index > children.Count)
                children.Add(child);
            else
                children.Insert(index, child);
            child.Parent = this;
            OnViewAdded(child);
        }

        public virtual void RemoveView(View view)
        {
            if (view == null || !children.Remove(view))
                return;
            view.Parent = null;
            OnViewRemoved(view);
        }

        public virtual void RemoveAllViews()
        {
            foreach (var child in children.ToArray())
                RemoveView(child);
        }

        public virtual void OnViewAdded(View child)
        {
        }

        public virtual void OnViewRemoved(View child)
        {
        }

        public virtual bool OnInterceptTouchEvent(MotionEvent ev)
        {
            return false;
        }

        protected override void DispatchDraw(Canvas canvas)
        {
            var drawingTime = System.Environment.TickCount64;
            foreach (var child in children.ToArray())
            {
                if (child.Visibility == ViewStates.Visible)
                    DrawChild(canvas, child, drawingTime);
            }
        }

        /// <summary>
        /// The canvas is neither moved to the child's Left and Top nor clipped to its frame, as
        /// Android does, so the child draws in its parent's coordinates.
        /// </summary>
        protected virtual bool DrawChild(Canvas canvas, View child, long drawingTime)
        {
            child.Draw(canvas);
            return false;
        }

        internal override View FindViewTraversal(int id)
        {
            if (Id == id)
                return this;
            foreach (var child in children)
            {
                var found = child.FindViewTraversal(id);
                if (found != null)
                    return found;
            }
            return null;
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
    }

    /// <summary>
    /// A window's decor view holds the content frame (id Android.Resource.Id.Content) that the
    /// content view goes into.
    /// </summary>
    public class Window : Java.Lang.Object
    {
        private readonly DecorFrame decor;
        private readonly Android.Widget.FrameLayout content;

        internal Window(Context context)
        {
            Context = context;
            decor = new DecorFrame(context);
            content = new Android.Widget.FrameLayout(context) { Id = Android.Resource.Id.Content };
            decor.AddView(content);
        }

        public Context Context { get; }

        public View DecorView => decor;

        public WindowManagerFlags Flags { get; private set; }

        public SoftInput SoftInputMode { get; private set; }

        public int LayoutWidth { get; private set; } = ViewGroup.LayoutParams.MatchParent;

        public int LayoutHeight { get; private set; } = ViewGroup.LayoutParams.MatchParent;

        public Drawable BackgroundDrawable { get; private set; }

        public int StatusBarColor { get; private set; }

        public void SetLayout(int width, int height)
        {
            LayoutWidth = width;
            LayoutHeight = height;
        }

        public void AddFlags(WindowManagerFlags flags)
        {
            Flags |= flags;
        }

        public void ClearFlags(WindowManagerFlags flags)
        {
            Flags &= ~flags;
        }

        public void SetSoftInputMode(SoftInput mode)
        {
            SoftInputMode = mode;
        }

        public void SetBackgroundDrawable(Drawable drawable)
        {
            BackgroundDrawable = drawable;
        }

        public void SetStatusBarColor(Color color)
        {
            StatusBarColor = color;
        }

        public T FindViewById<T>(int id) where T : View
        {
            return decor.FindViewById<T>(id);
        }

        internal void SetContentView(View view)
        {
            content.RemoveAllViews();
            if (view != null)
                content.AddView(view);
        }

        internal sealed class DecorFrame : Android.Widget.FrameLayout
        {
            public DecorFrame(Context context) : base(context)
            {
            }

            public IBinder Token { get; } = new Binder();
        }
    }

    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8
    }

    public enum LayerType
    {
        None = 0,
        Software = 1,
        Hardware = 2
    }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0,
        CenterHorizontal = 1,
        Left = 3,
        Right = 5,
        CenterVertical = 16,
        Center = 17,
        Top = 48,
        Bottom = 80,
        Start = 8388611,
        End = 8388613
    }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0,
        StateVisible = 4,
        AdjustResize = 16,
        AdjustPan = 32,
        AdjustNothing = 48
    }

    [Flags]
    public enum WindowManagerFlags
    {
        DimBehind = 2,
        TranslucentStatus = 67108864,
        DrawsSystemBarBackgrounds = int.MinValue
    }

    public enum WindowFeatures
    {
        NoTitle = 1
    }

    public enum MotionEventActions
    {
        Down = 0,
        Up = 1,
        Move = 2,
        Cancel = 3,
        PointerDown = 5,
        PointerUp = 6,
        Mask = 255,
        PointerIndexMask = 65280
    }

    /// <summary>
    /// One touch event of one pointer (id 0), at x, y in pixels relative to the view it is given to.
    /// </summary>
    public sealed class MotionEvent : Java.Lang.Object
    {
        private readonly float x;
        private readonly float y;

        private MotionEvent(long downTime, long eventTime, MotionEventActions action, float x, float y)
        {
            DownTime = downTime;
            EventTime = eventTime;
            Action = action;
            this.x = x;
            this.y = y;
        }

        public long DownTime { get; }

        public long EventTime { get; }

        public MotionEventActions Action { get; }

        public MotionEventActions ActionMasked => Action & MotionEventActions.Mask;

        public int ActionIndex => ((int)Action & (int)MotionEventActions.PointerIndexMask) >> 8;

        public int PointerCount => 1;

        /// <summary>
        /// metaState is dropped, and the event has one pointer, with id 0.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState)
        {
            return new MotionEvent(downTime, eventTime, action, x, y);
        }

        public int GetPointerId(int pointerIndex)
        {
            if (pointerIndex != 0)
                throw new ArgumentOutOfRangeException(nameof(pointerIndex));
            return 0;
        }

        public float GetX()
        {
            return x;
        }

        public float GetX(int pointerIndex)
        {
            GetPointerId(pointerIndex);
            return x;
        }

        public float GetY()
        {
            return y;
        }

        public float GetY(int pointerIndex)
        {
            GetPointerId(pointerIndex);
            return y;
        }
    }

    public interface IMenuItem
    {
        Java.Lang.ICharSequence TitleFormatted { get; }
    }

    public interface IMenu
    {
        IMenuItem Add(string title);
    }

    public abstract class ActionMode : Java.Lang.Object
    {
        public interface ICallback
        {
            bool OnActionItemClicked(ActionMode mode, IMenuItem item);

            bool OnCreateActionMode(ActionMode mode, IMenu menu);

            void OnDestroyActionMode(ActionMode mode);

            bool OnPrepareActionMode(ActionMode mode, IMenu menu);
        }
    }
}
