/*
 * Supplies a template for an empty order-notes view, in which a padded, centered grid holds one
 * centered label with "NoOrderNotes" translated text and the "LabelMain" style.
 */
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views.Templates;
using MvvmCross;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.ViewModels;
using ReactiveUI;
using Splat;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ProgressBar;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	public partial class OrderPageDirect : BaseContentPage<OrderViewModelDirect>
	{
		/// <summary>
		/// A new DataTemplate is made on every read of this property.
		/// </summary>
		private DataTemplate NoOrderNotesTemplate => new DataTemplate( () =>
		{
			object labelMain;
			// Page resources are checked first, then application resources; if neither has the
			// key, the style stays null.
			if ( !Resources.TryGetValue( "LabelMain", out labelMain ) )
				Application.Current?.Resources.TryGetValue( "LabelMain", out labelMain );

			var label = new Label
			{
				HorizontalOptions = LayoutOptions.Center,
				HorizontalTextAlignment = TextAlignment.Center,
				Style = labelMain as Style,
				Text = (string)new TranslateExtension { Text = "NoOrderNotes" }.ProvideValue( null ),
				VerticalOptions = LayoutOptions.Center
			};

			var grid = new Grid
			{
				Padding = new Thickness( 20 ),
				HorizontalOptions = LayoutOptions.Center,
				TranslationY = -5,
				VerticalOptions = LayoutOptions.Center
			};
			// The grid is the template's root.
			grid.Children.Add( label );

			return grid;
		} );
	}
}
