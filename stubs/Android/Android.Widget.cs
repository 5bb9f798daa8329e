// Stand-in for the Android host (Mono.Android), namespace Android.Widget: the widgets the Android projects create or get as
// renderer controls; they keep their text, colours, sizes and state. Toasts go to AndroidHost.Toasts.
using System;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Host;
using Android.Text;
using Android.Util;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class TextView : View
    {
        private Java.Lang.ICharSequence text = new SpannableString("");
        private float textSizePixels;
        private int selectionStart;
        private int selectionEnd;

        public TextView(Context context) : base(context)
        {
            textSizePixels = TypedValue.ApplyDimension(ComplexUnitType.Sp, 14f, Resources.DisplayMetrics);
        }

        public string Text
        {
            get => text.ToString();
            set => text = new SpannableString(value ?? "");
        }

        public Java.Lang.ICharSequence TextFormatted
        {
            get => text;
            set => text = value ?? new SpannableString("");
        }

        public string Hint { get; set; }

        public InputTypes InputType { get; set; } = InputTypes.ClassText;

        public GravityFlags Gravity { get; set; } = GravityFlags.Top | GravityFlags.Start;

        public Typeface Typeface { get; set; }

        public TypefaceStyle TypefaceStyle { get; private set; }

        public Android.Text.Method.IKeyListener KeyListener { get; set; }

        public int CurrentTextColor { get; private set; } = Color.Black;

        public int CurrentHintTextColor { get; private set; } = Color.LightGray;

        public int MinHeight { get; private set; }

        /// <summary>
        /// In pixels when read; a value set here is in sp, as on Android.
        /// </summary>
        public float TextSize
        {
            get => textSizePixels;
            set => textSizePixels = TypedValue.ApplyDimension(ComplexUnitType.Sp, value, Resources.DisplayMetrics);
        }

        public void SetTextSize(ComplexUnitType unit, float size)
        {
            textSizePixels = TypedValue.ApplyDimension(unit, size, Resources.DisplayMetrics);
        }

        public void SetTextColor(Color color)
        {
            CurrentTextColor = color;
        }

        public void SetHintTextColor(Color color)
        {
            CurrentHintTextColor = color;
        }

        public void SetTypeface(Typeface tf, TypefaceStyle style)
        {
            Typeface = tf;
            TypefaceStyle = style;
        }

        public void SetMinHeight(int minPixels)
        {
            MinHeight = minPixels;
        }

        /// <summary>
        /// The selection's start and end (the cursor when they are equal), within the text.
        /// </summary>
        public int SelectionStart => System.Math.Min(selectionStart, text.Length());

        public int SelectionEnd => System.Math.Min(selectionEnd, text.Length());

        /// <summary>
        /// The menu shown when text is selected; kept, not shown.
        /// </summary>
        public ActionMode.ICallback CustomSelectionActionModeCallback { get; set; }

        protected void Select(int start, int end)
        {
            if (start < 0 || end < 0 || start > text.Length() || end > text.Length())
                throw new IndexOutOfRangeException("setSelection(" + start + ", " + end + ") out of bounds, length " + text.Length());
            selectionStart = System.Math.Min(start, end);
            selectionEnd = System.Math.Max(start, end);
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }

        public void SetSelection(int start, int stop)
        {
            Select(start, stop);
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CompoundButton : Button
    {
        public CompoundButton(Context context) : base(context)
        {
        }

        public bool Checked { get; set; }

        public void Toggle()
        {
            Checked = !Checked;
        }

        public override bool PerformClick()
        {
            Toggle();
            return base.PerformClick();
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context)
        {
        }
    }

    public class Switch : CompoundButton
    {
        public Switch(Context context) : base(context)
        {
        }

        public Drawable TrackDrawable { get; set; } = new Drawable();

        public Drawable ThumbDrawable { get; set; } = new Drawable();
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public Bitmap ImageBitmap { get; private set; }

        public void SetImageBitmap(Bitmap bm)
        {
            ImageBitmap = bm;
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }

        public bool Indeterminate { get; set; }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class AbsoluteLayout : ViewGroup
    {
        public AbsoluteLayout(Context context) : base(context)
        {
        }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; } = Orientation.Horizontal;

        public GravityFlags Gravity { get; private set; } = GravityFlags.Top | GravityFlags.Start;

        public void SetGravity(GravityFlags gravity)
        {
            // The gravity is stored as given in this stub, whereas Android's LinearLayout adds
            // Start when no horizontal gravity is set and Top when no vertical gravity is set.
            Gravity = gravity;
        }

        /// <summary>
        /// Replaces only the vertical part of the gravity.
        /// </summary>
        public void SetVerticalGravity(GravityFlags verticalGravity)
        {
            const GravityFlags vertical = GravityFlags.Top | GravityFlags.Bottom | GravityFlags.CenterVertical;
            Gravity = (Gravity & ~vertical) | (verticalGravity & vertical);
        }

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    /// <summary>
    /// Month is 0-11; MinDate and MaxDate are milliseconds since the epoch and bound UpdateDate.
    /// </summary>
    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context)
        {
            var today = System.DateTime.Today;
            Year = today.Year;
            Month = today.Month - 1;
            DayOfMonth = today.Day;
        }

        public int Year { get; private set; }

        public int Month { get; private set; }

        public int DayOfMonth { get; private set; }

        /// <summary>
        /// MinDate and MaxDate leave the date unbounded by default in this stub, whereas Android's
        /// DatePicker by default limits dates to the years 1900 to 2100.
        /// </summary>
        public long MinDate { get; set; } = long.MinValue;

        public long MaxDate { get; set; } = long.MaxValue;

        public System.DateTime DateTime => new System.DateTime(Year, Month + 1, DayOfMonth);

        public void UpdateDate(int year, int month, int dayOfMonth)
        {
            var date = new System.DateTime(year, month + 1, dayOfMonth);
            var millis = new DateTimeOffset(date).ToUnixTimeMilliseconds();
            if (MinDate != long.MinValue && millis < MinDate)
                date = DateTimeOffset.FromUnixTimeMilliseconds(MinDate).LocalDateTime.Date;
            else if (MaxDate != long.MaxValue && millis > MaxDate)
                date = DateTimeOffset.FromUnixTimeMilliseconds(MaxDate).LocalDateTime.Date;
            Year = date.Year;
            Month = date.Month - 1;
            DayOfMonth = date.Day;
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1
    }

    public class Toast : Java.Lang.Object
    {
        private Toast(Context context, string text, ToastLength duration)
        {
            Context = context;
            Text = text;
            Duration = duration;
        }

        public Context Context { get; }

        public string Text { get; }

        public ToastLength Duration { get; }

        public static Toast MakeText(Context context, string text, ToastLength duration)
        {
            return new Toast(context, text, duration);
        }

        public void Show()
        {
            // Nothing is drawn here; the text is only handed to AndroidHost, whereas on Android
            // the toast is queued and shown on screen for its duration.
            AndroidHost.OnToastShown(Text);
        }
    }
}
