/*
 * A Xamarin.Forms Grid whose layout comes from compiled XAML, exposing a two-way bindable
 * MultiSelectionFilter.
 */
namespace Alvevo.Arclight.Base.UI.Views.Controls
{
	using Alvevo.Arclight.Base.Core.Models.Alvevo;
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;

	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MultiSelectionFilterControl : Grid
	{
		/// <summary>
		/// The default filter is created once at registration, so unbound instances share that one
		/// object; TwoWay pushes changes back to the bound source.
		/// </summary>
		public static readonly BindableProperty FilterInputProperty = BindableProperty.Create(nameof(FilterInput), typeof(MultiSelectionFilter), typeof(MultiSelectionFilterControl), new MultiSelectionFilter(), BindingMode.TwoWay);

		public MultiSelectionFilter FilterInput
		{
			get
			{
				return (MultiSelectionFilter)GetValue(FilterInputProperty);
			}
			set
			{
				SetValue(FilterInputProperty, value);
			}
		}

		public MultiSelectionFilterControl()
		{
			InitializeComponent();
		}
	}
}
