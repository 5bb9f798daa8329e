/*
 * Renders one labor entry in a summary list as a three-column row: a tappable work number with a
 * marker, the work description, and the hours with an optional skill. When bound, it looks up the
 * referenced work order, PM or inspection to decide whether that work is still active, and shows
 * the marker when it is not. Tapping the number broadcasts the bound ILaborVM through
 * MessagingCenter to any subscriber.
 */
using System;
using System.Collections.Generic;
using FacilityManager.DAL;
using FacilityManager.Interfaces;
using FacilityManager.Models;
using FacilityManager.Utils;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;

namespace FacilityManager.Views {
  public class LaborSummaryCell : ViewCell {
    /// <summary>
    /// A subscriber must use this message name together with the LaborSummaryCell sender type and
    /// the ILaborVM argument type.
    /// </summary>
    public const string WORK_LINK_CLICKED = "WORK_LINK_CLICKED";
    /// <summary>
    /// Work orders mark completion with a different status text than PMs and inspections, so there
    /// are two completion constants.
    /// </summary>
    const string STATUS_COMPLETED_WORKORDER = "Work Completed";
    const string STATUS_COMPLETED = "Completed";
    const string STATUS_CANCELED = "Canceled";
    talrarelLabel WarningLabel, IdLabel, DescriptionLabel, SkillLabel, HoursLabel;
    talrarelStackLayout HourSkillStack;
    List<Skill> MySkills = null;
    ILaborVM VM;
    WorkOrderDAL woDal;
    /// <summary>
    /// Created on first use and kept for the life of the cell, like the other data access objects
    /// below.
    /// </summary>
    WorkOrderDAL WODAL {
      get {
        if (woDal == null) {
          woDal = new WorkOrderDAL();
        }
        return woDal;
      }
    }

    PMDAL pmDal;
    PMDAL PMDAL {
      get {
        if (pmDal == null) {
          pmDal = new PMDAL();
        }
        return pmDal;
      }
    }

    InspectionDAL ciDal;
    InspectionDAL CIDAL {
      get {
        if (ciDal == null) {
          ciDal = new InspectionDAL();
        }
        return ciDal;
      }
    }

    SetupDAL setupDal;
    SetupDAL SetupDAL {
      get {
        if (setupDal == null) {
          setupDal = new SetupDAL();
        }
        return setupDal;
      }
    }

    public LaborSummaryCell() {
      // The middle column is 1.75 times as wide as each outer one, 3.75 star units in all, so the
      // description gets about 47% of the width left after spacing.
      Grid g = new Grid {
        ColumnDefinitions = {
          new ColumnDefinition {Width = GridLength.Star},
          new ColumnDefinition {Width = new GridLength(1.75, GridUnitType.Star)},
          new ColumnDefinition {Width = GridLength.Star}
        },
        RowDefinitions = {
          new RowDefinition {Height = GridLength.Star},
          new RowDefinition {Height = new GridLength(0.5, GridUnitType.Star)}
        },
        ColumnSpacing = 16,
        Padding = new Thickness(0, 5)
      };

      IdLabel = new talrarelLabel {
        HorizontalOptions = LayoutOptions.Start,
        VerticalOptions = LayoutOptions.Start,
        LabelType = TALRAREL.Mobile.Utils.LabelTypes.ItemSubTitle,
        TextColor = Color.FromHex(Theme.talrarelStyle.Variables.Colors.Info),
        TextDecorations = TextDecorations.Underline,
        HorizontalTextAlignment = TextAlignment.Start
      };
      IdLabel.GestureRecognizers.Add(new TapGestureRecognizer {
        Command = new Xamarin.Forms.Command(() => {
          // Sends whichever item is bound at tap time, since VM is replaced on each rebind.
          MessagingCenter.Send<LaborSummaryCell, ILaborVM>(this, WORK_LINK_CLICKED, VM);
        })
      });

      // Made visible only when the linked work is not active.
      WarningLabel = new talrarelLabel {
        HorizontalOptions = LayoutOptions.End,
        VerticalOptions = LayoutOptions.Start,
        TextColor = Color.FromHex(Theme.talrarelStyle.Variables.Colors.Info),
        FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
        HorizontalTextAlignment = TextAlignment.End,
        Text = "*"
      };

      talrarelStackLayout IdCellContent = new talrarelStackLayout {
        Orientation = StackOrientation.Horizontal,
        VerticalOptions = LayoutOptions.Start,
        Spacing = 2
      };
      IdCellContent.Children.Add(IdLabel);
      IdCellContent.Children.Add(WarningLabel);

      DescriptionLabel = new talrarelLabel {
        LabelType = TALRAREL.Mobile.Utils.LabelTypes.ItemSubTitle,
        HorizontalOptions = LayoutOptions.Start,
        VerticalOptions = LayoutOptions.Start,
        HorizontalTextAlignment = TextAlignment.Start,
        TextColor = Color.Black
      };

      HoursLabel = new talrarelLabel {
        LabelType = TALRAREL.Mobile.Utils.LabelTypes.ItemSubTitle,
        HorizontalOptions = LayoutOptions.End,
        HorizontalTextAlignment = TextAlignment.End,
        Padding = new Thickness(0)
      };

      HourSkillStack = new talrarelStackLayout {
        Orientation = StackOrientation.Vertical,
        HorizontalOptions = LayoutOptions.End,
        VerticalOptions = LayoutOptions.Start,
        Spacing = 0
      };
      HourSkillStack.Children.Add(HoursLabel);

      SkillLabel = new talrarelLabel {
        LabelType = TALRAREL.Mobile.Utils.LabelTypes.ItemSubTitle,
        HorizontalOptions = LayoutOptions.End,
        FontSize = 10,
        HorizontalTextAlignment = TextAlignment.End,
        Padding = new Thickness(0)

      };

      HourSkillStack.Children.Add(SkillLabel);

      g.Children.Add(IdCellContent, 0, 0);
      g.Children.Add(DescriptionLabel, 1, 0);
      g.Children.Add(HourSkillStack, 2, 0);

      View = g;
    }

    protected override void OnBindingContextChanged() {
      base.OnBindingContextChanged();
      if (BindingContext == null) {
        return;
      }

      VM = (ILaborVM)BindingContext;

      string workIdLabel;
      bool active;
      // Any work type other than WorkOrder or PM is looked up as an inspection.
      if (VM.WorkType == PointerTypeEnum.WorkOrder) {
        workIdLabel = LocalizationResources.Locale.woNum;
        WorkOrder wo = WODAL.GetWorkOrder(VM.WorkId);

        // A record that cannot be found counts as inactive, so the marker shows for it too.
        active = (wo != null && wo.Status != STATUS_COMPLETED_WORKORDER && wo.Status != STATUS_CANCELED);
      } else if (VM.WorkType == PointerTypeEnum.PM) {
        workIdLabel = LocalizationResources.Locale.pmNum;
        PM pm = PMDAL.GetPM(VM.WorkId);

        active = (pm != null && pm.Status != STATUS_COMPLETED && pm.Status != STATUS_CANCELED);
      } else {
        workIdLabel = LocalizationResources.Locale.inspNum;
        Inspection insp = CIDAL.GetInspection(VM.WorkId);

        active = (insp != null && insp.Status != STATUS_COMPLETED && insp.Status != STATUS_CANCELED);
      }
      WarningLabel.IsVisible = !active;
      // The prefix and the id are joined with no separator.
      IdLabel.Text = $"{workIdLabel}{VM.WorkId}";
      DescriptionLabel.Text = VM.WorkDescription;


      // The skill shows only when the item's property has more than one skill and a skill name is
      // set. Hiding it otherwise stops a reused cell from keeping the previous item's skill.
      MySkills = SetupDAL.GetSkills(VM.PropId);
      if (MySkills != null && MySkills.Count > 1 && !String.IsNullOrWhiteSpace(VM.LaborSkillName)) {
        SkillLabel.Text = $"({VM.LaborSkillName})";
        SkillLabel.IsVisible = true;
      } else {
        SkillLabel.IsVisible = false;
      }
      // The default ToString uses the current culture, so 2.5 shows as 2.5 or as 2,5.
      HoursLabel.Text = VM.LaborHours.ToString();
    }
  }
}
