/*
 * Defines the row template for one labor entry. It shows a stripe image, the work id after a
 * clipboard icon, the work description, and a "view" link. Tapping the link sends
 * WORK_LINK_CLICKED with the row's labor, and LaborSummaryPage opens that work item. Text comes
 * from bindings to the cell's ILaborVM binding context.
 */
using FacilityManager.Interfaces;
using FacilityManager.LocalizationResources;
using FacilityManager.Models;
using FacilityManager.Utils;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;
using static TALRAREL.Mobile.Utils.Theme;

namespace FacilityManager.Views
{
	public class LaborSummaryCell: Grid
	{
		private TALRAREL.Mobile.Utils.Theme.talrarelMobileStyleSheet _talrarelStyle;
		/// <summary>
		/// Resolved from the shared theme on first access and cached.
		/// </summary>
		private TALRAREL.Mobile.Utils.Theme.talrarelMobileStyleSheet talrarelStyle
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

		// builder specific fields
		talrarelLabel HoursLabel;
		talrarelLabel WOLabel;
		talrarelLabel DescriptionLabel;
		talrarelLabel WOStatus;
		talrarelStackLayout HoursAndDescriptionStack;
		talrarelStackLayout WOLinkStack;
		talrarelImage PriorityColor;

		/// <summary>
		/// Row 0 holds the stripe, the id and description, and the link in columns 0, 1 and 3; a
		/// 2-unit divider in row 1 spans all four columns.
		/// </summary>
		public LaborSummaryCell()
		{
			StackLayout divider = new talrarelStackLayout
			{
				HeightRequest = 2,
				BackgroundColor = Color.FromHex("#E2E2E2"),
				Margin = 0
			};

			InitHours();
			InitContent();
			InitStatus();

			Children.Add(PriorityColor, 0, 0);
			Children.Add(HoursAndDescriptionStack, 1, 0);
			Children.Add(WOLinkStack, 3, 0);

			Children.Add(divider, 0, 1);
			Grid.SetColumnSpan(divider, 4);
		}

		private void InitHours()
		{

			PriorityColor = new talrarelImage{
				Source = ImageSource.FromFile("stripe.png"),
				Margin = new Thickness(0,0,0,5)
			};
			// Binds hours with two fixed decimals, so 2.5 shows as "2.50".
			HoursLabel = new talrarelLabel{
				FontAttributes = FontAttributes.Bold,
				FontSize = 30,
				HorizontalOptions = LayoutOptions.Center,
                Margin = 0
			};

			// set bindings
			HoursLabel.SetBinding(Label.TextProperty, nameof(Labor.LaborHours), stringFormat: "{0:0.00}");
		}

		private void InitContent()
		{
			// The id span follows the icon span inside one label, so its format adds a leading
			// space.
			Span woIdSpan = new Span();
			WOLabel = new talrarelLabel
			{
				FormattedText = new FormattedString
				{
					Spans =
					{
						new Span
						{
							FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
							Text = IconSet.ClipboardList.GetDescription().ToString()
						},
						woIdSpan
					}
				},
				TextColor = Color.FromHex("#3498db"),
				HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(1)
			};

			// set bindings
			woIdSpan.SetBinding(Span.TextProperty, nameof(Labor.WorkId), stringFormat: " {0}");

			// wo description
			DescriptionLabel = new talrarelLabel
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
                Margin = new Thickness(1, 0)
			};

			// set bindings
			DescriptionLabel.SetBinding(Label.TextProperty, nameof(ILaborVM.WorkDescription));

			HoursAndDescriptionStack = new talrarelStackLayout{
				Orientation = StackOrientation.Horizontal,
				Spacing = 0,
				Margin = new Thickness(1,2)
			};

			HoursAndDescriptionStack.Children.Add(WOLabel);
			HoursAndDescriptionStack.Children.Add(DescriptionLabel);

			WOLinkStack = new talrarelStackLayout
			{
				Orientation = StackOrientation.Vertical,
				Spacing = 3,
				Margin = 5
			};
			talrarelLabel Icon = new talrarelLabel {
				FontFamily = FontAwesomeUtil.GetFAPlatformFontFamily(),
				Text = IconSet.AngleDoubleRight.GetDescription().ToString(),
				HorizontalOptions = LayoutOptions.Center,
				FontSize = 24,
                Margin = new Thickness(1, 0),
			};
			talrarelLabel LinkText = new talrarelLabel
			{
				Text = Locale.viewLink,
				FontSize = 12,
                Margin = new Thickness(1, 0),
				HorizontalOptions = LayoutOptions.Center
			};
			WOLinkStack.Children.Add(Icon);
			WOLinkStack.Children.Add(LinkText);
			// Sends the binding context cast to ILaborVM, and LaborSummaryPage receives it only
			// while it is subscribed.
			WOLinkStack.GestureRecognizers.Add(new TapGestureRecognizer
			{
				Command = new Command(()=> {
					MessagingCenter.Send(this, "WORK_LINK_CLICKED", (ILaborVM)BindingContext);
				})
			});
		}

		private void InitStatus()
		{
			// Shows the labor's status through a binding.
			WOStatus = new talrarelLabel
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(1, 5)
			};

			// set bindings
			WOStatus.SetBinding(Label.TextProperty, nameof(ILaborVM.Status));
		}

	}
}
