using System.ComponentModel;
using Xamarin.Forms;
using TALRAREL.Mobile.BaseApp;
using TALRAREL.Mobile.Utils;

namespace TALRAREL.Mobile.Controls
{
	public class talrarelStackLayout : StackLayout, System.ComponentModel.INotifyPropertyChanged
	{
		#region Variables
		private StackTypes stackType;
		#endregion
		#region Public Functions
		/// <summary>
		/// Focuses the first child only; returns false when there are no children.
		/// </summary>
		public bool Focus()
		{
			if (Children.Count > 0)
				return Children[0].Focus();

			return false;
		}
		#endregion
		#region Public Properties
		/// <summary>
		/// Gets or sets the name for the cell, this is required for some control (for example Radio inside of a CellStack)
		/// </summary>
		public string Name
		{
			get; set;
		}

		/// <summary>
		/// Gets or sets the accessibility label/hint reader text
		/// </summary>
		public string AccessibilityID
		{
			get; set;
		}
		#endregion
		#region Public Events
		/// <summary>
		/// Kept separate from the PropertyChanged event that StackLayout already has, and raised
		/// only through NotifyPropertyChanged.
		/// </summary>
		public event PropertyChangedEventHandler ControlPropertyChanged;
		#endregion
		#region Protected Functions
		protected void NotifyPropertyChanged(string info)
		{
			if (ControlPropertyChanged != null)
				ControlPropertyChanged(this, new PropertyChangedEventArgs(info));
		}
		#endregion
		#region Public Functions
		/// <summary>
		/// Set a data binding to a control
		/// </summary>
		/// <param name="property"></param>
		/// <param name="path"></param>
		public void SetDataBinding(BindableProperty property, string path)
		{
			this.SetBinding(property, path);
		}
		#endregion
		#region Binding Properties
		public static readonly BindableProperty TagProperty =
				BindableProperty.Create(
					propertyName: "Tag",
					returnType: typeof(string),
					declaringType: typeof(talrarelStackLayout),
					defaultValue: "",
					defaultBindingMode: BindingMode.TwoWay);

		public string Tag
		{
			get
			{
				return (string)GetValue(TagProperty);
			}
			set
			{
				SetValue(TagProperty, value);
			}
		}
		#endregion
		#region Constructor
		public talrarelStackLayout() : base()
		{
			// Going through the setter means a new stack gets a transparent background whenever
			// theming is on.
			StackType = StackTypes.Default;
		}
		#endregion
		#region Public Properties
		/// <summary>
		/// Gets or sets the type of the stack layout
		/// </summary>
		public StackTypes StackType
		{
			get
			{
				return stackType;
			}
			set
			{
				stackType = value;

				// With theming off, the type is only stored and no colour, padding or spacing is
				// touched.
				if (talrarelConfigurations.ApplyTheme == true)
				{
					switch (stackType)
					{
						case StackTypes.Cell:
							// Each themed value is applied only if it is non-blank, so a blank
							// entry keeps the layout's current value.
							if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CellStack.DefaultValues.BackgroundColor))
								BackgroundColor = Theme.GetColor(Theme.talrarelStyle.CellStack.DefaultValues.BackgroundColor);

							if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CellStack.DefaultValues.Padding))
								Padding = Util.GetThickness(Theme.talrarelStyle.CellStack.DefaultValues.Padding);

							if (!string.IsNullOrWhiteSpace(Theme.talrarelStyle.CellStack.DefaultValues.Spacing))
								Spacing = double.Parse(Theme.talrarelStyle.CellStack.DefaultValues.Spacing);

							break;


						default:
							// Any non-Cell type resets the background to transparent, undoing an
							// earlier Cell background.
							BackgroundColor = Color.Transparent;
							break;
					}
				}
			}
		}                
		#endregion
	}
}
