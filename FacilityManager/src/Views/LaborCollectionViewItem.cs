/*
 * Lays out one labor entry as a grid row in one of two forms, chosen once per instance by a
 * permission check. In punch clock mode it shows a read-only date, start time, finish time and
 * hours, with an optional skill. Otherwise it offers pickers for hours in quarter steps, for skill
 * and for finish date, and these write back into the bound ILaborVM and set its Updated flag.
 * OnBindingContextChanged fills the controls from each new item and raises IsInitializing during
 * that work, so the picker handlers ignore the changes it causes.
 */
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using System;
using System.Collections.Generic;
using System.Globalization;
using FacilityManager.Models;
using FacilityManager.LocalizationResources;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.Utils;
using LabelTypes = TALRAREL.Mobile.Utils.LabelTypes;
using Command = Xamarin.Forms.Command;
using FacilityManager.Controls;

namespace FacilityManager.Views {
  public class LaborCollectionViewItem : Xamarin.Forms.Grid {
    /// <summary>
    /// Top of the hours picker range; a bound item with more hours than this shows no selected
    /// hour.
    /// </summary>
    const double MAX_LABOR_HOURS = 13;
    SetupDAL setupDal;
    SetupDAL SetupDAL {
      get {
        if (setupDal == null) {
          setupDal = new SetupDAL();
        }
        return setupDal;
      }
    }

    /// <summary>
    /// Cached on first read, so the permission is checked once per instance and the layout built in
    /// the constructor matches the branch OnBindingContextChanged takes.
    /// </summary>
    bool? _punchClockMode;
    bool PunchClockMode {
      get {
        if (!_punchClockMode.HasValue) {
          // Punch clock mode is on unless the element permission is granted.
          _punchClockMode = !FMSession.CheckElementPermission("FM_DISABLELABORPUNCHCLOCKMODE");
        }
        return _punchClockMode.Value;
      }
    }

    List<Skill> MySkills = null;
    List<double> LaborHours;
    ILaborVM Labor;
    Xamarin.Forms.Picker HoursPicker, SkillsPicker;
    talrarelDatePicker DatePicker;

    talrarelLabel DateLabel, StartTimeLabel, EndTimeLabel,TotalTimeLabel, SkillLabel;

    /// <summary>
    /// True while OnBindingContextChanged fills controls from the item, so the picker handlers
    /// neither copy those values back nor mark the item updated.
    /// </summary>
    bool IsInitializing = false;

    public LaborCollectionViewItem() {
      // The skills for id 0 decide at construction whether the skill controls are added at all;
      // more than one skill is needed.
      MySkills = SetupDAL.GetSkills(0);

      LaborHours = new List<double>();
      // 0.25 is exact in binary floating point, so the sums stay exact: 53 values from 0 to 13,
      // e.g. 4.5 at index 18. That lets FindIndex match stored hours by plain equality.
      for (double time = 0; time <= MAX_LABOR_HOURS; time += 0.25) {
        LaborHours.Add(time);
      }

      // Four equal columns: date, start time, finish time, then hours with the skill beneath it.
      if (PunchClockMode) {
        ColumnDefinitions = new ColumnDefinitionCollection {
          new ColumnDefinition {
            Width = GridLength.Star
          },
          new ColumnDefinition {
            Width = GridLength.Star
          },
          new ColumnDefinition {
            Width = GridLength.Star
          },
          new ColumnDefinition {
            Width = GridLength.Star
          }
        };
        RowDefinitions = new RowDefinitionCollection {
          new RowDefinition {
            Height = GridLength.Star
          }
        };

        ColumnSpacing = 16;

        DateLabel = new talrarelLabel {
          Margin = new Thickness(0),
          Padding = new Thickness(0)
        };

        StartTimeLabel = new talrarelLabel {
          Margin = new Thickness(0),
          Padding = new Thickness(0)
        };

        EndTimeLabel = new talrarelLabel {
          Margin = new Thickness(0),
          Padding = new Thickness(0)
        };
        // Only the finish time and hours are bound; the date and start time are set by hand in
        // OnBindingContextChanged.
        EndTimeLabel.SetBinding(Label.TextProperty, new Binding("LaborFinishDateTime", BindingMode.OneWay, new TimeStringConverter()));

        TotalTimeLabel = new talrarelLabel {
          Margin = new Thickness(0),
          Padding = new Thickness(0),
          HorizontalOptions = LayoutOptions.Start,
          HorizontalTextAlignment = TextAlignment.Start,
        };
        TotalTimeLabel.SetBinding(Label.TextProperty, new Binding("LaborHours", BindingMode.OneWay));

        SkillLabel = new talrarelLabel {
          HorizontalOptions = LayoutOptions.Start,
          LabelType = LabelTypes.ItemSubTitle,
          FontSize = 10,
          HorizontalTextAlignment = TextAlignment.Start,
          Padding = new Thickness(0)
        };
        // Shows the skill in parentheses, e.g. a skill named Paint shows as (Paint). The second
        // binding hides the label when the name is blank.
        SkillLabel.SetBinding(Label.TextProperty, new Binding("LaborSkillName", BindingMode.OneWay, stringFormat: "({0})"));
        SkillLabel.SetBinding(IsVisibleProperty, new Binding("LaborSkillName", BindingMode.OneWay, new SkillNotEmptyConverter()));

        talrarelStackLayout TotalSkillsStackLayout = new talrarelStackLayout {
          Orientation = StackOrientation.Vertical,
          HorizontalOptions = LayoutOptions.Start,
          VerticalOptions = LayoutOptions.Start,
          Spacing = 0
        };
        TotalSkillsStackLayout.Children.Add(TotalTimeLabel);
        if (MySkills != null && MySkills.Count > 1) {
          TotalSkillsStackLayout.Children.Add(SkillLabel);
        }

        Children.Add(DateLabel, 0, 0);
        Children.Add(StartTimeLabel, 1, 0);
        Children.Add(EndTimeLabel, 2, 0);
        Children.Add(TotalSkillsStackLayout, 3, 0);
      } else {
        // Three equal columns: hours picker, skill picker (only when there is more than one
        // skill), finish date picker.
        ColumnDefinitions = new ColumnDefinitionCollection {
          new ColumnDefinition {
            Width = GridLength.Star
          },
          new ColumnDefinition {
            Width = GridLength.Star
          },
          new ColumnDefinition {
            Width = GridLength.Star
          }
        };
        ColumnSpacing = 16;
        RowDefinitions = new RowDefinitionCollection {
          new RowDefinition {
            Height = GridLength.Auto
          }
        };
        HoursPicker = new Xamarin.Forms.Picker {
          Title = Locale.totalHours,
          ItemsSource = LaborHours
        };
        // On iOS the picker reports a new selection only once the user finishes choosing, not
        // while the wheel spins.
        HoursPicker.On<iOS>().SetUpdateMode(Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
        HoursPicker.SelectedIndexChanged += (object sender, EventArgs e) => {
          // Index 0 (zero hours) and -1 (no selection) leave the item unchanged.
          if (HoursPicker.SelectedIndex > 0 && !IsInitializing) {
            Labor.LaborHours = (double)HoursPicker.SelectedItem;
            Labor.Updated = true;
          }
        };


        if (MySkills != null && MySkills.Count > 1) {
          SkillsPicker = new Xamarin.Forms.Picker {
            Title = Locale.select_skill,
            ItemsSource = MySkills,
            ItemDisplayBinding = new Binding("LookupLabel")
          };
          SkillsPicker.On<iOS>().SetUpdateMode(Xamarin.Forms.PlatformConfiguration.iOSSpecific.UpdateMode.WhenFinished);
          SkillsPicker.SelectedIndexChanged += (object sender, EventArgs e) => {
            if (!IsInitializing) {
              Labor.LaborSkill = (Skill)SkillsPicker.SelectedItem;
              Labor.Updated = true;
            }
          };
          Children.Add(SkillsPicker, 1, 0);
        }

        DatePicker = new talrarelDatePicker {
          Margin = new Thickness(0),
          Padding = new Thickness(0),
          IsRequired = true,
          HideClearButton = true
        };

        DatePicker.ValueChanged += (object sender, TALRAREL.Mobile.Controls.ValueChangedEventArgs e) => {
          // With no finish time yet, the finish becomes the picked date at midnight. Otherwise the
          // existing time of day moves to the new date, e.g. a 14:30 finish stays 14:30 on the
          // picked day.
          if (DatePicker.Date.HasValue && !IsInitializing) {
            if (!Labor.LaborFinishDateTime.HasValue) {
              Labor.LaborFinishDateTime = DatePicker.Date;
            } else {
              Labor.LaborFinishDateTime = DatePicker.Date.GetValueOrDefault().Add(Labor.LaborFinishDateTime.GetValueOrDefault().TimeOfDay);
            }
            Labor.Updated = true;
          }
        };

        Children.Add(HoursPicker, 0, 0);
        Children.Add(DatePicker, 2, 0);
      }
    }

    protected override void OnBindingContextChanged() {
      base.OnBindingContextChanged();
      IsInitializing = true;

      // The cast throws if a non-null context is not an ILaborVM.
      Labor = (ILaborVM)BindingContext;
      if (Labor == null) {
        return;
      }

      if (!PunchClockMode) {
        // Hours above 13, or off the quarter grid (e.g. 4.1, for which FindIndex returns -1),
        // leave the picker with no selection.
        if (Labor.LaborHours > MAX_LABOR_HOURS) {
          HoursPicker.SelectedIndex = -1;
        } else {
          HoursPicker.SelectedIndex = LaborHours.FindIndex(h => h == Labor.LaborHours);
        }

        // Reloads the skills for the item's property, so the choices follow the bound item. A
        // skill name with no match selects nothing.
        MySkills = SetupDAL.GetSkills(Labor.PropId);
        if (MySkills != null && MySkills.Count > 1) {
          SkillsPicker.ItemsSource = MySkills;
          SkillsPicker.SelectedIndex = MySkills.FindIndex(s => s.Name == Labor.LaborSkillName);
        }

        if (Labor.LaborFinishDateTime.HasValue) {
          // Drops the time part; the picker takes the date alone.
          DatePicker.Date = Labor.LaborFinishDateTime.GetValueOrDefault().Date;
        }
      } else {
        // The start comes from the stored start time, or else is worked back as finish minus
        // hours: a 17:30 finish with 2.5 hours gives 03:00 PM under an English culture. With
        // neither value set, both labels keep the text from any earlier item.
        if (Labor.LaborStartDateTime.HasValue) {
          DateLabel.Text = Labor.LaborStartDateTime.Value.ToString("d", CultureInfo.CurrentUICulture);
          // hh is the 12-hour clock. With no culture argument, the current culture supplies the
          // AM/PM designator.
          StartTimeLabel.Text = Labor.LaborStartDateTime.Value.ToString("hh:mm tt");
        } else if (Labor.LaborFinishDateTime.HasValue) {
          DateTime startTime = Labor.LaborFinishDateTime.Value.AddHours(-Labor.LaborHours);
          DateLabel.Text = startTime.ToString("d", CultureInfo.CurrentUICulture);
          StartTimeLabel.Text = startTime.ToString("hh:mm tt");
        }
      }

      IsInitializing = false;
    }

    /// <summary>
    /// Formats a nullable DateTime as a 12-hour time with its designator, and as an empty string
    /// for null; it converts one way only.
    /// </summary>
    class TimeStringConverter : IValueConverter {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        DateTime? dt = (DateTime?)value;
        if (dt.HasValue) {
          return String.Format("{0:hh}:{0:mm} {0:tt}", dt.Value);
        } else {
          return "";
        }
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotSupportedException();
      }
    }

    class SkillNotEmptyConverter : IValueConverter {
      public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
        // A null value casts to a null string and counts as blank, so the skill label hides.
        return !String.IsNullOrWhiteSpace((string)value);
      }

      public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
        throw new NotSupportedException();
      }
    }
  }
}
