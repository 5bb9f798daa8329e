/*
 * Defines the group header for a day in the labor list: a divider, an arrow icon, the group Title,
 * and a "Total Hours:" caption before the bound Subtitle. Tapping anywhere on the header sends
 * HEADER_CLICKED, and LaborSummaryPage toggles that group's expansion.
 */
using FacilityManager.Interfaces;
using FacilityManager.Models;
using FacilityManager.Utils;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;

namespace FacilityManager.Views
{
	public class LaborSummaryGroupingHeader: Grid
	{
		private talrarelMobileStyleSheet _talrarelStyle;
		/// <summary>
		/// Resolved from the shared theme on first access and cached.
		/// </summary>
		private talrarelMobileStyleSheet talrarelStyle
		{
			get
			{
				if (_talrarelStyle == null)
				{
					_talrarelStyle = TALRAREL.Mobile.Utils.Theme.talrarelStyle;
				}

				return _talrarelStyle;
			}
		}

		talrarelLabel TitleLabel;
		talrarelLabel HoursLabel;
		talrarelLabel TapToFilter;

		public LaborSummaryGroupingHeader()
		{
			// Row 0 holds a 3-unit divider across all three columns, and row 1 holds the icon, the
			// title and the hours stack.
			StackLayout Divider = new talrarelStackLayout{
				BackgroundColor = Color.FromHex("#E2E2E2"),
				HeightRequest = 3
			};
			talrarelLabel Icon = new talrarelLabel
			{
				FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
				Text = IconSet.AngleRight.GetDescription().ToString(),
				HorizontalOptions = LayoutOptions.Center,
				FontSize = 24
			};
			// The initial text is replaced once the Title binding below resolves.
			TitleLabel = new talrarelLabel
			{
				HorizontalOptions = LayoutOptions.Center,
				FontSize = 20,
				TextColor = Color.FromHex(talrarelStyle.Variables.Colors.OrangePrimary),
				Text = "due date from"
			};
			HoursLabel = new talrarelLabel{
				HorizontalOptions = LayoutOptions.Center,
				FontSize = 14,
				TextColor = Color.Black
			};
			var totalHoursText = new talrarelLabel{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				FontSize = 14,
				TextColor = Color.FromHex(talrarelStyle.Variables.Colors.OrangePrimary),
				Text = "Total Hours: "
			};
			TapToFilter = new talrarelLabel{
				HorizontalOptions = LayoutOptions.EndAndExpand,
				Text = "Tap to filter",
				FontSize = 14,
				TextColor = Color.Silver
			};

            // set bindings
            TitleLabel.SetBinding(Label.TextProperty, nameof(ListGrouping<ILaborVM>.Title));
			// Shows the group's Subtitle after the "Total Hours:" caption.
			HoursLabel.SetBinding(Label.TextProperty, nameof(ListGrouping<ILaborVM>.Subtitle));

			var hoursAndTapToFilter = new talrarelStackLayout{
				HorizontalOptions = LayoutOptions.End,
				Orientation = StackOrientation.Horizontal,
				Spacing = 0
			};

			hoursAndTapToFilter.Children.Add(totalHoursText);
			hoursAndTapToFilter.Children.Add(HoursLabel);

			Children.Add(Divider, 0, 0);
			Grid.SetColumnSpan(Divider, 3);

			Children.Add(Icon, 0, 1);
			Children.Add(TitleLabel, 1, 1);
			Children.Add(hoursAndTapToFilter, 2, 1);

			// The whole header is the tap target. The message carries the title text, but the page
			// finds the group through this header's binding context.
			GestureRecognizers.Add(new TapGestureRecognizer{
				Command = new Command(()=> {
					MessagingCenter.Send(this, "HEADER_CLICKED", TitleLabel.Text);
				})
			});
		}
	}
}
