/*
 * Provides a labelled input control that hosts a switch inside the layout inherited from
 * talrarelBaseInput. The control keeps inputValue as the switch state in string form, "True" or
 * "False". IsToggledProperty and the inner switch are kept in step both ways. A binding change
 * reaches the switch through OnIsToggledChanged. A user toggle runs SwitchControl_Toggled, which
 * writes the property back, raises ValueChanged with the old and new strings, and then raises the
 * internal Toggled event.
 */
using System;
using Xamarin.Forms;

namespace TALRAREL.Mobile.Controls
{
	/// <summary>
	/// A plain Switch that only adds an AccessibilityID string. Each talrarelSwitch wraps one
	/// instance of it.
	/// </summary>
	internal class talrarelBaseSwitch : Switch
	{
		/// <summary>
		/// Gets or sets the accessibility label/hint reader text
		/// </summary>
		public string AccessibilityID { get; set; }

		public talrarelBaseSwitch() : base()
		{

		}
	}

	public class talrarelSwitch : talrarelBaseInput
	{
		internal bool isValid = true;
		internal string validationMessage = "";

		#region Variables
		private talrarelBaseSwitch switchControl;
		#endregion
		#region Binding Properties
		/// <summary>
		/// When this property is bound, changes drive the inner switch through OnIsToggledChanged.
		/// Toggles of the inner switch are written back here.
		/// </summary>
		public static readonly BindableProperty IsToggledProperty =
		BindableProperty.Create(
			propertyName: "IsToggled",
			returnType: typeof(bool),
			declaringType: typeof(talrarelSwitch),
			defaultValue: false,
			defaultBindingMode: BindingMode.TwoWay,
			propertyChanged: OnIsToggledChanged);

		public static readonly BindableProperty TagProperty =
		BindableProperty.Create(
			propertyName: "Tag",
			returnType: typeof(string),
			declaringType: typeof(talrarelSwitch),
			defaultValue: "",
			defaultBindingMode: BindingMode.TwoWay);
		#endregion
		#region Public Events
		internal event EventHandler<ValueChangedEventArgs> Toggled;
		#endregion
		#region Constructor
		public talrarelSwitch() : base()
		{
			switchControl = new talrarelBaseSwitch();
			switchControl.HorizontalOptions = LayoutOptions.EndAndExpand;
			switchControl.Toggled += SwitchControl_Toggled;

			// Seeds inputValue so that the first toggle reports the starting state, "False", as
			// its old value.
			inputValue = switchControl.IsToggled.ToString();

			input.Children.Add(switchControl);
		}
		#endregion
		#region Public Functions
		/// <summary>
		/// Binds the inner switch directly, so the bound value bypasses this control's
		/// IsToggledProperty and OnIsToggledChanged.
		/// </summary>
		public void SetBinding(string path)
		{
			switchControl.SetBinding(Switch.IsToggledProperty, path);
		}
		#endregion
		#region Public Properties
		//Is Enabled
		public bool IsEnabled
		{
			get
			{
				return switchControl.IsEnabled;
			}
			set
			{
				switchControl.IsEnabled = value;
			}
		}
		//Toggled
		private static void OnIsToggledChanged(BindableObject bindable, object oldValue, object newValue)
		{
			var control = ((talrarelSwitch)bindable).switchControl;

			// A null new value, or a missing inner switch, leaves the switch unchanged.
			if (newValue != null && control != null)
				control.IsToggled = (bool)newValue;
		}

		/// <summary>
		/// The setter writes both the inner switch and the bindable property, while the getter
		/// always reads from the switch.
		/// </summary>
		public bool IsToggled
		{ get => switchControl.IsToggled; set { switchControl.IsToggled = value; SetValue(IsToggledProperty, value); } }
		//Tag
		public string Tag
		{
			get => (string)GetValue(TagProperty);
			set => SetValue(TagProperty, value);
		}
		#endregion
		#region Private Functions
		private void SwitchControl_Toggled(object sender, ToggledEventArgs e)
		{
			//Handle Input events
			//Raise value changed
			var args = new ValueChangedEventArgs();
			// Example: switching on gives oValue "False" and nValue "True", because inputValue
			// still holds the previous state at this point.
			args.oValue = inputValue;
			inputValue = switchControl.IsToggled.ToString();
			args.nValue = inputValue;
			// Writing the value back keeps bindings current. OnIsToggledChanged then assigns the
			// same value to the switch, so no further toggle follows.
			SetValue(IsToggledProperty, switchControl.IsToggled);
			RaiseEvent(this, args, talrarelBaseInputEvents.ValueChanged);

			// The sender passed here is the inner switch, not this control.
			Toggled?.Invoke(sender, args);
		}
		#endregion
	}
}
