/*
 * Builds the row template for one work history entry: a border line, then a category name with its
 * icon beside the entry's id and description, then a row of dates, status, priority and result.
 * Every field is bound one-way to the binding context by property name. Four nested converters
 * decide what appears: which layouts show for the entry's object type, which date shows for its
 * completion state, how the scheduled date is formatted and which icon matches the category. Some
 * layouts share a grid cell and rely on these visibility bindings so that only one of them shows
 * at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;

namespace FacilityManager.Views
{
  public class WorkHistoryListItem : Grid
  {
    talrarelLabel IDLabel;
    talrarelLabel DescriptionLabel;
    talrarelStackLayout IDStack;
    talrarelLabel CompletedDateLabel;
    talrarelLabel ScheduledDateLabel;
    talrarelLabel PriorityLabel;
    talrarelLabel ResultLabel;
    talrarelLabel StatusLabel;
    talrarelLabel CategoryLabel;
    Image CategoryIcon;

    public WorkHistoryListItem()
    {
      ColumnDefinitions = new ColumnDefinitionCollection
      {
        new ColumnDefinition {Width = GridLength.Star},
        new ColumnDefinition {Width = GridLength.Star},
        new ColumnDefinition {Width = GridLength.Star}
      };

      // Row 0 is auto-sized to hold just the one-unit border line; rows 1 and 2 share the
      // remaining height equally.
      RowDefinitions = new RowDefinitionCollection
      {
        new RowDefinition {Height = GridLength.Auto},
        new RowDefinition {Height = GridLength.Star},
        new RowDefinition {Height = GridLength.Star}
      };

      ColumnSpacing = 16;
      RowSpacing = 5;
      Padding = 10;

      IDLabel = Utils.CommonViewGenerators.GetCaptionStyleLabel();
      DescriptionLabel = Utils.CommonViewGenerators.GetCaptionStyleLabel();
      IDStack = new talrarelStackLayout
      {
        Orientation = StackOrientation.Vertical,
        Spacing = 2,
        Margin = 0,
        Padding = 0
      };
      IDStack.Children.Add(IDLabel);
      IDStack.Children.Add(DescriptionLabel);

      CompletedDateLabel = Utils.CommonViewGenerators.GetCaptionStyleLabel();
      ScheduledDateLabel = Utils.CommonViewGenerators.GetCaptionStyleLabel();
      PriorityLabel = Utils.CommonViewGenerators.GetCaptionStyleLabel();
      ResultLabel = Utils.CommonViewGenerators.GetCaptionStyleLabel();
      StatusLabel = Utils.CommonViewGenerators.GetCaptionStyleLabel();
      CategoryLabel = Utils.CommonViewGenerators.GetCaptionStyleLabel();
      CategoryIcon = new Image();
      // Centers the category text above its icon within the vertical stack.
      CategoryLabel.HorizontalOptions = LayoutOptions.Center;
      talrarelStackLayout CategoryLayout = new talrarelStackLayout
      {
        Orientation = StackOrientation.Vertical,
        Spacing = 2,
        Margin = 0,
        Padding = 0
      };
      CategoryLayout.Children.Add(CategoryLabel);
      CategoryLayout.Children.Add(CategoryIcon);


      //add xaml bindings to elements
      IDLabel.SetBinding(Label.TextProperty, new Binding("ObjectId", BindingMode.OneWay));
      DescriptionLabel.SetBinding(Label.TextProperty, new Binding("Description", BindingMode.OneWay));
      // The completed date uses the binding's {0:d} format, while the scheduled date goes through
      // DateFormatConverter, which also turns a null value into an empty string.
      CompletedDateLabel.SetBinding(Label.TextProperty, new Binding("CompletedDate", BindingMode.OneWay, null, null, "{0:d}"));
      ScheduledDateLabel.SetBinding(Label.TextProperty, new Binding("ScheduledDate", BindingMode.OneWay, new DateFormatConverter()));
      PriorityLabel.SetBinding(Label.TextProperty, new Binding("Priority", BindingMode.OneWay));
      ResultLabel.SetBinding(Label.TextProperty, new Binding("Result", BindingMode.OneWay));
      StatusLabel.SetBinding(Label.TextProperty, new Binding("Status", BindingMode.OneWay));
      CategoryLabel.SetBinding(Label.TextProperty, new Binding("Category", BindingMode.OneWay));
      // The same Category value drives both the text and the icon; CategoryToImageConverter picks
      // the icon file.
      CategoryIcon.SetBinding(Image.SourceProperty, new Binding("Category", BindingMode.OneWay, new CategoryToImageConverter()));


      talrarelStackLayout PriorityLayout = Utils.CommonViewGenerators.GetLabelledItemStack(LocalizationResources.Locale.priority, PriorityLabel, Color.Black);
      talrarelStackLayout ResultLayout = Utils.CommonViewGenerators.GetLabelledItemStack(LocalizationResources.Locale.result, ResultLabel, Color.Black);
      talrarelStackLayout CompleteLayout = Utils.CommonViewGenerators.GetLabelledItemStack(LocalizationResources.Locale.completedDate, CompletedDateLabel, Color.Black);
      talrarelStackLayout ScheduleLayout = Utils.CommonViewGenerators.GetLabelledItemStack(LocalizationResources.Locale.scheduledDate, ScheduledDateLabel, Color.Black);
      talrarelStackLayout StatusLayout = Utils.CommonViewGenerators.GetLabelledItemStack(LocalizationResources.Locale.status, StatusLabel, Color.Black);

      // The converter parameter lists the object types for which the layout is visible; priority
      // shows only for work orders.
      PriorityLayout.SetBinding(IsVisibleProperty, new Binding("ObjectType", BindingMode.OneWay, new VisibilityByTypeConverter(), new List<Utils.PointerTypeEnum> { Utils.PointerTypeEnum.WorkOrder }));
      // Result shares cell (2,2) with priority and shows for PM and CommInspection entries; the
      // two type lists decide which of the pair appears.
      ResultLayout.SetBinding(IsVisibleProperty, new Binding("ObjectType", BindingMode.OneWay, new VisibilityByTypeConverter(), new List<Utils.PointerTypeEnum> { Utils.PointerTypeEnum.PM, Utils.PointerTypeEnum.CommInspection }));
      // Completed and scheduled date layouts share cell (0,2); IsCompleted shows this one and its
      // inverse shows the other, so exactly one is visible.
      CompleteLayout.SetBinding(IsVisibleProperty, new Binding("IsCompleted", BindingMode.OneWay));
      ScheduleLayout.SetBinding(IsVisibleProperty, new Binding("IsCompleted", BindingMode.OneWay, new InverseBoolConverter()));

      //Add the layouts using the Xaml markup grid coordinates
      BoxView BorderLine = new BoxView
      {
        HeightRequest = 1,
        BackgroundColor = Color.FromHex(TALRAREL.Mobile.Utils.Theme.talrarelStyle.Variables.Colors.DisabledText),
        HorizontalOptions = LayoutOptions.FillAndExpand,
        Margin = 0
      };
      BorderLine.SetBinding(IsVisibleProperty, new Binding("ShowSeparator", BindingMode.OneWay));
      // Left 0, right 3, top 0, bottom 1: the line spans all three columns of row 0.
      Children.Add(BorderLine, 0, 3, 0, 1);

      Children.Add(CategoryLayout, 0, 1);
      // Id and description span columns 1 and 2 of row 1, beside the category in column 0.
      Children.Add(IDStack, 1, 3, 1, 2);
      Children.Add(CompleteLayout, 0, 2);
      Children.Add(ScheduleLayout, 0, 2);
      Children.Add(StatusLayout, 1, 2);
      Children.Add(PriorityLayout, 2, 2);
      Children.Add(ResultLayout, 2, 2);
    }

    /// <summary>
    /// Returns true when the bound object type is in the parameter list; the casts require a
    /// PointerTypeEnum value and a List of PointerTypeEnum as the parameter.
    /// </summary>
    class VisibilityByTypeConverter : IValueConverter
    {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        Utils.PointerTypeEnum objectType = (Utils.PointerTypeEnum)value;
        List<Utils.PointerTypeEnum> priorityTypes = (List<Utils.PointerTypeEnum>)parameter;

        return (priorityTypes.Contains(objectType));
      }

      /// <summary>
      /// Every binding that uses these converters is one-way, so converting back is never
      /// requested.
      /// </summary>
      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Negates the bound bool, so the scheduled date shows only while IsCompleted is false.
    /// </summary>
    class InverseBoolConverter : IValueConverter
    {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        return (!(bool)value);
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Formats a DateTime with the short date pattern of the current UI culture rather than the
    /// current culture; a null value yields an empty string.
    /// </summary>
    class DateFormatConverter : IValueConverter
    {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        if (value == null)
        {
          return "";
        }

        return (((DateTime)value).ToString("d", CultureInfo.CurrentUICulture));
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        throw new NotImplementedException();
      }
    }

    /// <summary>
    /// Maps a category name to an icon file by exact, case-sensitive match: "Plumbing" gives
    /// icon_plumbing.png, but "plumbing", null, a value that is not a string or any other name
    /// falls back to the wrench icon.
    /// </summary>
    class CategoryToImageConverter : IValueConverter
    {
      public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        if (value == null)
        {
          return ("icon_wrench.png");
        }

        string category = value as string;

        if ("HVAC".Equals(category))
        {
          return ("icon_hvac.png");
        }
        else if ("Plumbing".Equals(category))
        {
          return ("icon_plumbing.png");
        }
        else if ("Electrical".Equals(category))
        {
          return ("icon_electrical.png");
        }

        return ("icon_wrench.png");
      }

      public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
        throw new NotImplementedException();
      }
    }

  }
}
