/*
 * Xamarin.Forms Grid that exposes a two-way bindable date range filter, so a page binds its filter
 * model and gets back edits made within the control's XAML layout.
 */
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
	public partial class DateRangeFilterControl : Grid
	{
		public DateRangeFilterControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// TwoWay is the default binding mode, so changes flow back to the source even when the
		/// page's binding sets no mode.
		/// </summary>
		public static readonly BindableProperty FilterInputProperty = BindableProperty.Create(propertyName: nameof(FilterInput), returnType: typeof(Core.Models.Alvevo.DateRangeFilter), declaringType: typeof(DateRangeFilterControl), defaultValue: new Core.Models.Alvevo.DateRangeFilter(), defaultBindingMode: BindingMode.TwoWay);

		public Core.Models.Alvevo.DateRangeFilter FilterInput
		{
			get => (Core.Models.Alvevo.DateRangeFilter)GetValue(FilterInputProperty);
			set => SetValue(FilterInputProperty, value);
		}


	}
}
