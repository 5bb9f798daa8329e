/*
 * A list row showing equipment in three equal-width columns, filled from either an Equipment or an
 * EquipmentWOXref binding context. The constructor builds the grid and a tap handler once;
 * OnBindingContextChanged rewrites the three label texts each time the cell is bound to a new
 * item. A tap broadcasts the bound item through MessagingCenter under ITEM_SELECTED.
 */
using FacilityManager.Models;
using FacilityManager.Utils;
using Xamarin.Forms;

namespace FacilityManager.Views
{
    public class EquipmentListItemCell : ViewCell
	{
        /// <summary>
        /// Message key that subscribers listen on to learn which item was tapped.
        /// </summary>
        public const string ITEM_SELECTED = "ITEM_SELECTED";

		/// <summary>
		/// The three labels are kept as fields so that OnBindingContextChanged can reuse them when
		/// the cell is bound to another item.
		/// </summary>
		TALRAREL.Mobile.Controls.talrarelLabel NameLabel;
		TALRAREL.Mobile.Controls.talrarelLabel MiddleLabel;
		TALRAREL.Mobile.Controls.talrarelLabel DescriptionLabel;

        public EquipmentListItemCell()
		{
            string fontFamily = FontAwesomeUtil.GetFAPlatformFontFamily();

			var grid = new Grid()
			{
				ColumnDefinitions =
				{
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star },
					new ColumnDefinition { Width = GridLength.Star },
				},
				ColumnSpacing = 10,
				Padding = 10,
			};

			NameLabel = new TALRAREL.Mobile.Controls.talrarelLabel
			{
                FontFamily = fontFamily,
                FontSize = 14,
			};
			MiddleLabel = new TALRAREL.Mobile.Controls.talrarelLabel
			{
                FontFamily = fontFamily,
                FontSize = 14,
            };
			DescriptionLabel = new TALRAREL.Mobile.Controls.talrarelLabel
			{
                FontFamily = fontFamily,
                FontSize = 14,
            };

			grid.Children.Add(NameLabel, 0, 0);
			grid.Children.Add(MiddleLabel, 1, 0);
			grid.Children.Add(DescriptionLabel, 2, 0);

            grid.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // The type check is exact, so any other context is sent as EquipmentWOXref;
                    // because the payload type differs, Equipment and EquipmentWOXref taps reach
                    // different MessagingCenter subscriptions.
                    if (typeof(Models.Equipment) == this.BindingContext.GetType())
                        MessagingCenter.Send(this, ITEM_SELECTED, this.BindingContext as Models.Equipment);
                    else
                        MessagingCenter.Send(this, ITEM_SELECTED, this.BindingContext as EquipmentWOXref);
                })
            });

            View = grid;
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null context leaves the labels showing whatever they last displayed.
            if (this.BindingContext == null)
            {
                return;
            }


            if (typeof(EquipmentWOXref) == this.BindingContext.GetType())
            {
                var vm = (EquipmentWOXref)this.BindingContext;
                // When a parent name exists, the parent goes first and the equipment name moves to
                // the middle column; for example, parent "Boiler" with equipment "Pump" shows
                // "Boiler | Pump | description".
                NameLabel.Text = !string.IsNullOrWhiteSpace(vm.ParentEquipmentName) ? vm.ParentEquipmentName : vm.EquipmentName;
                MiddleLabel.Text = !string.IsNullOrWhiteSpace(vm.ParentEquipmentName) ? vm.EquipmentName : "";
                DescriptionLabel.Text = vm.EquipmentDescription;
            }
            else
            {
                // Any context that is not an EquipmentWOXref is treated as Equipment and shows its
                // name, type name and description.
                var vm = this.BindingContext as Models.Equipment;
                NameLabel.Text = vm.Name;
                MiddleLabel.Text = vm.EquipmentTypeName;
                DescriptionLabel.Text = vm.Description;

            }        
        }
    }
}
