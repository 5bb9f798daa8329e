/*
 * Builds an in-page alert overlay: a full-size tinted backdrop holding a centred rounded frame
 * with a type-specific icon, the message, and up to two buttons. The constructor assembles the
 * whole tree at once, and the owning page displays it through Content. It asks the page to hide it
 * through HideMenu whenever a button is clicked or, unless it is modal, the backdrop is tapped.
 */
using System;
using Xamarin.Forms;
using TALRAREL.Mobile.Controls;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Views
{
	/// <summary>
	/// Derives from View but renders nothing itself; the visual tree lives in layoutMain and is
	/// reached through Content.
	/// </summary>
	internal class talrarelActionAlertPage : View
	{
		talrarelStackLayout layoutMain;
		talrarelStackLayout layoutContent;
		talrarelFrame layoutAlertBox;
		talrarelIcon iconAlert;
		talrarelBaseContentPage pageParent;

		public View Content { get { return layoutMain; } }

		talrarelLabel lblAlertMessage;
		talrarelButton negativeButton, positiveButton;



		/// <summary>
		/// Forwards to the backdrop layout rather than this View, so sizing set here applies to the
		/// visible overlay.
		/// </summary>
		public double WidthRequest 
		{
			get 
			{
				return this.layoutMain.WidthRequest;
			}
			set 
			{
				this.layoutMain.WidthRequest = value;
			}
		}

		public double HeightRequest
		{
			get 
			{
				return this.layoutMain.HeightRequest;
			}
			set 
			{
				this.layoutMain.HeightRequest = value;
			}
		}

		/// <summary>
		/// The negative button is shown only when actionOnNegativeButton is non-null; the positive
		/// button is always shown, and with a null action its click only hides the alert.
		/// </summary>
		internal talrarelActionAlertPage (talrarelBaseContentPage page, string message, ActionAlertTypes alertType
			, Action actionOnPositiveButton, Action actionOnNegativeButton
			, string positiveButtonCaption, string negativeButtonCaption, bool isModal = false)
		{
			pageParent = page;

			layoutMain = new talrarelStackLayout 
			{ 
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Theme.GetColor("10%" + Theme.talrarelStyle.Variables.Colors.BarBackground)
			};

			// Modal alerts get no backdrop tap handler, so only the buttons can dismiss them.
			if (!isModal)
			{
				var tapGestureRecognizer = new TapGestureRecognizer();
				tapGestureRecognizer.Tapped += (s, e) => 
				{
					pageParent.HideMenu();
				};
				layoutMain.GestureRecognizers.Add(tapGestureRecognizer);
			}

			layoutAlertBox = new talrarelFrame { 
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = Theme.GetColor(Theme.talrarelStyle.ContentPage.DefaultValues.BackgroundColor),
				CornerRadius = 5f
			};

			// Holds the message row above the button row; it becomes the frame's content only at
			// the end of the constructor.
			layoutContent = new talrarelStackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				BackgroundColor = Color.Transparent,
				Padding = 0
			};

			layoutMain.Children.Add (layoutAlertBox);

			talrarelStackLayout layoutMessageBox = new talrarelStackLayout
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Padding = Util.GetThickness (Theme.talrarelStyle.Button.DefaultValues.Margin),
				Spacing = 5,
				BackgroundColor = Color.Transparent
			};

			var layoutButtonBox = new talrarelStackLayout
			{
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.End,
				Orientation = StackOrientation.Horizontal,
				Spacing = 1,
				Padding = 0
			};

			layoutContent.Children.Add (layoutMessageBox);
			layoutContent.Children.Add (layoutButtonBox);

			iconAlert = new talrarelIcon ("FontAwesome.otf") 
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				IconSize = 40,
				Padding = 0,
				IconPadding = 0,
			};

			layoutMessageBox.Children.Add (iconAlert);

			// There is no default case, so an alert type not listed here leaves the icon with no
			// glyph or colour set. Question and Success share the success colour.
			switch (alertType) 
			{
				case ActionAlertTypes.Question:
				{
					iconAlert.Icon = IconSet.md_Help;
					iconAlert.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Success);
					
					break;
				}
				case ActionAlertTypes.Information:
				{
					iconAlert.Icon = IconSet.md_Info;
					iconAlert.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Info);

					break;
				}
				case ActionAlertTypes.Error:
				{
					iconAlert.Icon = IconSet.md_Error;
					iconAlert.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Danger);

					break;
				}
				case ActionAlertTypes.Warning:
				{
					iconAlert.Icon = IconSet.md_Warning;
					iconAlert.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Warning);

					break;
				}
				case ActionAlertTypes.Success:
				{
					iconAlert.Icon = IconSet.md_Check_Circle;
					iconAlert.IconColor = Theme.GetColor(Theme.talrarelStyle.Variables.Colors.Success);

					break;
				}
			}

			lblAlertMessage = new talrarelLabel 
			{ 
				Text = message,
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				LabelType = LabelTypes.ItemTitle,
				VerticalTextAlignment = TextAlignment.Center,
				AccessibilityID = "acc_id_lbl_alert_msg"
			};
			layoutMessageBox.Children.Add (lblAlertMessage);

			// Accessibility IDs are built from the captions, so identical captions give both
			// buttons the same ID.
			negativeButton = new talrarelButton 
			{ 
				Text = negativeButtonCaption, 
				HorizontalOptions = LayoutOptions.End,
				IsVisible = (actionOnNegativeButton != null),
				IsPrimary = false,
				AccessibilityID = "acc_id_btn_" + negativeButtonCaption
			};
			// Hides the alert first, then runs the action; with a null action the click is a plain
			// dismiss.
			negativeButton.Clicked += (o, e) => 
			{
				pageParent.HideMenu();

				actionOnNegativeButton?.Invoke();
			};
			
			layoutButtonBox.Children.Add (negativeButton);

			positiveButton = new talrarelButton 
			{ 
				Text = positiveButtonCaption, 
				IsPrimary = true,
				HorizontalOptions = LayoutOptions.End,
				AccessibilityID = "acc_id_btn_" + positiveButtonCaption
			};
			// Uses the same order as the negative button: hide, then invoke.
			positiveButton.Clicked += (o, e) => 
			{
				pageParent.HideMenu();

				actionOnPositiveButton?.Invoke();
			};

			layoutButtonBox.Children.Add (positiveButton);

			// Assigned only after both rows are filled, which completes the chain of backdrop,
			// frame and content.
			layoutAlertBox.Content = layoutContent;
		}

	}
}
