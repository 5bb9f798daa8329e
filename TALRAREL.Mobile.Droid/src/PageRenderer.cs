/*
 * Registers custom Xamarin.Forms renderers on Android for two page types, a label, a master-detail
 * page and a slide popup. Both page renderers refresh the global power-save flag and the
 * push-notification request when built and again whenever their page raises
 * PushNotificationEnabledPropertyChanged. The talrarelBaseContentPage renderer also opens a
 * slide-out menu on request and exposes its element-changed, layout and size callbacks as settable
 * Action hooks. The label renderer applies an accessibility ID and an asset font, rebuilding
 * formatted-text spans through reflection. The master-detail renderer sizes the drawer by faking
 * the screen width during layout, and the popup renderer records the screen size once.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using TALRAREL.Mobile.Views;
using static Android.Manifest;
using TALRAREL.Mobile.Droid.Utils;
using TALRAREL.Mobile.Controls;
using Android.Graphics;
using TALRAREL.Mobile.Droid.Interfaces;
using System.Reflection;

[assembly: ExportRenderer(typeof(talrarelBaseContentPage3), typeof(TALRAREL.Mobile.Droid.talrarelBaseContentPage3Renderer))]
[assembly: ExportRenderer(typeof(talrarelBaseContentPage), typeof(TALRAREL.Mobile.Droid.talrarelBaseContentPageRenderer))]
[assembly: ExportRenderer(typeof(talrarelLabel), typeof(TALRAREL.Mobile.Droid.talrarelLabelRenderer))]
[assembly: ExportRenderer(typeof(talrarelMasterDetail), typeof(TALRAREL.Mobile.Droid.talrarelMasterDetailRenderer))]
[assembly: ExportRenderer(typeof(talrarelSlidePopupView), typeof(TALRAREL.Mobile.Droid.talrarelSlidePopupViewRenderer))]

namespace TALRAREL.Mobile.Droid
{
  /// <summary>
  /// Renderer for talrarelBaseContentPage3 pages. It records the last touch position on the page in
  /// device-independent units.
  /// </summary>
  public class talrarelBaseContentPage3Renderer : PageRenderer
  {
    private talrarelBaseContentPage3 currentPage;
    private global::Android.Content.Context context;

    /// <summary>
    /// Rendering a page is when the global power-save flag and the push-notification request are
    /// brought up to date.
    /// </summary>
    public talrarelBaseContentPage3Renderer(global::Android.Content.Context context) : base(context) 
    {
      this.context = context;

      // Sets the power save mode
      BaseApp.talrarelConfigurations.IsPowerSaveModeOn = (Utils.Util.IsPowerSaveModeOn(context));
      Utils.Util.TogglePushNotificationRequest(context);
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
    {
      base.OnElementChanged(e);

      currentPage = (talrarelBaseContentPage3) e.NewElement;

      if (currentPage != null)
      {
        // A handler is attached to each new page element, so the push-notification request follows
        // that page's setting.
        currentPage.PushNotificationEnabledPropertyChanged += (sender, args) =>
        {
          Utils.Util.TogglePushNotificationRequest(context);
        };
      }
    }

    /// <summary>
    /// Runs as touch events pass down through the page before its child views get them, so the page
    /// records positions even for touches that land on children.
    /// </summary>
    public override bool OnInterceptTouchEvent(global::Android.Views.MotionEvent ev)
    {
      bool result = base.OnInterceptTouchEvent(ev);

      var x = ev.GetX();
      var y = ev.GetY();

      // DensityDpi divided by 160 is the density scale, so pixels become device-independent units:
      // x = 540 at 480 dpi gives 540 / 3 = 180.
      currentPage.TouchX = (double)x / ((int)this.Resources.DisplayMetrics.DensityDpi / 160.0f);
      currentPage.TouchY = (double)y / ((int)this.Resources.DisplayMetrics.DensityDpi / 160.0f);

      return result;
    }
  }

  public class talrarelBaseContentPageRenderer : PageRenderer, IPageRenderer
  {
    private talrarelBaseContentPage currentPage;
    private global::Android.Content.Context context;

    /// <summary>
    /// As in the talrarelBaseContentPage3 renderer, building this renderer refreshes the power-save
    /// flag and the push-notification request.
    /// </summary>
    public talrarelBaseContentPageRenderer(global::Android.Content.Context context) : base(context)
    {
      this.context = context;

      // Sets the power save mode
      BaseApp.talrarelConfigurations.IsPowerSaveModeOn = (Utils.Util.IsPowerSaveModeOn(context));
      Utils.Util.TogglePushNotificationRequest(context);
    }
    /// <summary>
    /// The sender must be a talrarelBaseContentPage. A new handler is built on each request and
    /// told whether the page belongs to a master-detail layout, and then the page's ShowMenuAction,
    /// if any, opens the menu.
    /// </summary>
    void DisplaySlider(object sender, EventArgs e)
    {
      var sliderHandler = new talrarelSlideOverKitHandler();
      var isInMasterDetail = false;
      if (((talrarelBaseContentPage)sender).ParentMasterDetail != null)
      {
        isInMasterDetail = true;
      }
      sliderHandler.Init(this, (talrarelBaseContentPage)sender, isInMasterDetail);
      ((talrarelBaseContentPage)sender).ShowMenuAction?.Invoke();
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Page> e)
    {
      base.OnElementChanged(e);

      currentPage = (talrarelBaseContentPage) e.NewElement;

      if (currentPage != null)
      {
        // The slider handler is attached to every new page element so that page can ask for its
        // slide-out menu.
        currentPage.DisplaySlider += DisplaySlider;
        currentPage.PushNotificationEnabledPropertyChanged += (sender, args) =>
        {
          Utils.Util.TogglePushNotificationRequest(context);
        };
      }

      // External listeners are notified after this renderer has attached its own handlers.
      OnElementChangedEvent?.Invoke(e);
    }

    protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      base.OnElementPropertyChanged(sender, e);
    }
    protected override void OnLayout(bool changed, int l, int t, int r, int b)
    {
      base.OnLayout(changed, l, t, r, b);
      // These hooks forward native layout and size changes to whoever set the matching Action
      // property; with none set the calls do nothing.
      OnLayoutEvent?.Invoke(changed, l, t, r, b);
    }

    protected override void OnSizeChanged(int w, int h, int oldw, int oldh)
    {
      base.OnSizeChanged(w, h, oldw, oldh);
      OnSizeChangedEvent?.Invoke(w, h, oldw, oldh);
    }

    /// <summary>
    /// Settable hooks for code that needs the native element-changed, layout and size notifications
    /// of the page.
    /// </summary>
    public Action<ElementChangedEventArgs<Page>> OnElementChangedEvent { get; set; }
    public Action<bool, int, int, int, int> OnLayoutEvent { get; set; }
    public Action<int, int, int, int> OnSizeChangedEvent { get; set; }
  }

  public class talrarelLabelRenderer : Xamarin.Forms.Platform.Android.LabelRenderer
  {
    private global::Android.Content.Context context;
    public talrarelLabelRenderer(global::Android.Content.Context context) : base(context)
    {
      this.context = context;
    }

    protected override void OnElementChanged(ElementChangedEventArgs<Label> e)
    {
      base.OnElementChanged(e);
      // The font and accessibility ID can only be applied once both the native TextView and the
      // Forms label exist.
      if (Control != null && Element != null)
      {
        SetAccessibilityID((TALRAREL.Mobile.Controls.talrarelLabel)Element);
        SetFont((TALRAREL.Mobile.Controls.talrarelLabel)Element, this.Control);
      }
    }

    protected override void OnElementPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
      base.OnElementPropertyChanged(sender, e);

      if (sender != null)
      {
        // The accessibility ID is reapplied on every property change, but fonts are rebuilt only
        // for text, font and color changes, because SetFont recreates the typeface and every span.
        SetAccessibilityID((TALRAREL.Mobile.Controls.talrarelLabel)sender);
        if (e.PropertyName == Label.FormattedTextProperty.PropertyName || e.PropertyName == Label.TextProperty.PropertyName || e.PropertyName == Label.FontAttributesProperty.PropertyName || e.PropertyName == Label.FontProperty.PropertyName || e.PropertyName == Label.FontSizeProperty.PropertyName || e.PropertyName == Label.FontFamilyProperty.PropertyName || e.PropertyName == Label.TextColorProperty.PropertyName)
          SetFont((TALRAREL.Mobile.Controls.talrarelLabel)sender, this.Control);
      }
    }

    private void SetAccessibilityID(TALRAREL.Mobile.Controls.talrarelLabel label)
    {
      // An empty ID leaves any existing ContentDescription in place.
      if (!string.IsNullOrEmpty(label.AccessibilityID))
      {
        this.Control.ContentDescription = label.AccessibilityID;
      }
    }

    private void SetFont(TALRAREL.Mobile.Controls.talrarelLabel label, global::Android.Widget.TextView control)
    {
      try
      {
        if (!string.IsNullOrEmpty(label.FontFamily))
        {
          // FontFamily is used as a file path inside the app's assets; without a FontFamily, the
          // label keeps the platform font.
          var typeface = Typeface.CreateFromAsset(context.Assets, label.FontFamily);
          if (typeface != null)
          {
            Control.Typeface = typeface;

            switch (label.FontAttributes)
            {
              case FontAttributes.Italic:
                control.SetTypeface(typeface, TypefaceStyle.Italic);
                break;
              case FontAttributes.Bold:
                control.SetTypeface(typeface, TypefaceStyle.Bold);
                break;
              // Bold together with Italic is the combined flag value and needs its own case, since
              // neither single-flag case matches it.
              case FontAttributes.Bold | FontAttributes.Italic:
                control.SetTypeface(typeface, TypefaceStyle.BoldItalic);
                break;
              case FontAttributes.None:
              default:
                control.SetTypeface(typeface, TypefaceStyle.Normal);
                break;
            }

            // Check for formatted text.
            if (label?.FormattedText is FormattedString)
            {
                          // Get the type info where the FontSpan class is stored in FormattedStringExtentions and set it to t, with a hack so it's accessible
                          // Set some more variable with reflection to store info
                          var formtxtJavaClass = typeof(Xamarin.Forms.Platform.Android.FormattedStringExtensions);
              Type fontSpanClass = formtxtJavaClass.GetNestedType("FontSpan", System.Reflection.BindingFlags.NonPublic);

              // The current text is copied into a new SpannableString so its spans can be removed
              // and replaced before the copy is assigned back.
              var spannable = new global::Android.Text.SpannableString(control.TextFormatted);
              var spans = spannable.GetSpans(0, spannable.ToString().Length, Java.Lang.Class.FromType(fontSpanClass));

              foreach (var span in spans)
              {
                // Store the span info in a few nice variables
                var start = spannable.GetSpanStart(span);
                var end = spannable.GetSpanEnd(span);
                var flags = spannable.GetSpanFlags(span);
                // The span's Forms Font is read through reflection because the span type is not
                // public.
                Xamarin.Forms.Font formTxtFont = (Xamarin.Forms.Font)fontSpanClass.GetProperty("Font").GetValue(span, null);

                              // Remove the old span and set a new one our own
                              spannable.RemoveSpan(span);
                var spanTypeface = new TALRAREL.Mobile.Droid.Utils.talrarelSpanTypeface(context, control, formTxtFont);
                spannable.SetSpan(spanTypeface, start, end, flags);
              }

              // Apply the changes to the control
              control.TextFormatted = spannable;
            }
          }
        }
      }
      catch
      {
      }
    }
  }


  public class talrarelMasterDetailRenderer : Xamarin.Forms.Platform.Android.AppCompat.MasterDetailPageRenderer
  {
    /// <summary>
    /// Holds the master-detail page that was laid out most recently, and is replaced on every
    /// layout.
    /// </summary>
    public static talrarelMasterDetail _masterDetailPage;
    public talrarelMasterDetailRenderer(global::Android.Content.Context context) : base(context) { }

    protected override void OnLayout(bool changed, int l, int t, int r, int b)
    {
      var masterDetailPage = (talrarelMasterDetail)((IVisualElementRenderer)this).Element;
      _masterDetailPage = masterDetailPage;
      // The master pane gets a horizontal padding of -1 and is relaid out before the native layout
      // runs.
      masterDetailPage.Master.Padding = new Thickness(-1, 0, -1, 0);
      masterDetailPage.Master.ForceLayout();

      // With a positive DrawerWidth, the base layout runs while DisplayMetrics.WidthPixels reports
      // DrawerWidth, and the real width is put back afterwards. For example, a 1080 px screen with
      // DrawerWidth 800 is laid out as if 800 px wide and then restored to 1080.
      if (masterDetailPage.DrawerWidth > 0)
      {
        var physicalWidth = (int)Resources.DisplayMetrics.WidthPixels;
        Resources.DisplayMetrics.WidthPixels = int.Parse(masterDetailPage.DrawerWidth.ToString());
        base.OnLayout(changed, l, t, r, b);
        Resources.DisplayMetrics.WidthPixels = physicalWidth;
        return;
      }
      base.OnLayout(changed, l, t, r, b);
    }
  }


  public class talrarelSlidePopupViewRenderer : VisualElementRenderer<talrarelSlidePopupView>
  {
    public talrarelSlidePopupViewRenderer(global::Android.Content.Context context) : base(context) { }

    protected override void OnElementChanged(ElementChangedEventArgs<talrarelSlidePopupView> e)
    {
      base.OnElementChanged(e);

      // The screen size is stored only while both values are still zero, so the first popup
      // rendered sets it in density-independent units: 1080 px at density 2.625 gives about 411.4.
      if (TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenHeight == 0 && TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth == 0)
      {
        TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenWidth = this.Resources.DisplayMetrics.WidthPixels / this.Resources.DisplayMetrics.Density;
        TALRAREL.Mobile.Utils.ScreenSizeHelper.ScreenHeight = this.Resources.DisplayMetrics.HeightPixels / this.Resources.DisplayMetrics.Density;
      }
    }
  }
}
