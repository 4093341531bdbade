/*
 * Builds, in code, a two-column grid with a view-details button and a confirm button, each wired
 * to a command on the data context found through the element named "This". Button styles are
 * looked up by key, first in the page resources and then in the application resources.
 */
#pragma warning disable
namespace Alvevo.Arclight.Base.UI.Pages
{
	using Xamarin.Forms;
	using Xamarin.Forms.Xaml;
	using Syncfusion.XForms.Buttons;
	using Alvevo.Arclight.Base.UI.Resources;

	public partial class EpodDeliveryFlowPage : global::Alvevo.Arclight.Base.UI.Pages.BaseContentPage<global::Alvevo.Arclight.Base.Core.ViewModels.EpodDeliveryFlowViewModel>
	{

		global::Xamarin.Forms.Grid LoadDataTemplate()
		{
			global::Xamarin.Forms.Grid __rootgrid = new global::Xamarin.Forms.Grid()
			{
				// "*,*" makes two equal star columns, so with 360 width and 16 spacing each button
				// gets (360-16)/2 = 172.
				ColumnDefinitions = (global::Xamarin.Forms.ColumnDefinitionCollection)new global::Xamarin.Forms.ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,*"),
				ColumnSpacing = (double)16,
				RowSpacing = (double)0,
			};
			// Both command bindings resolve against this context, so it must expose
			// ViewDetailsCommand and ConfirmCommand.
			__rootgrid.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext.DataContext", source: FindByName("This")));

			var __btnViewDetails = new global::Syncfusion.XForms.Buttons.SfButton()
			{
				HorizontalTextAlignment = (global::Xamarin.Forms.TextAlignment)new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"),
				Padding = new global::Xamarin.Forms.Thickness(12),
			};
			global::Xamarin.Forms.Grid.SetColumn(__btnViewDetails, 0);
			__btnViewDetails.SetBinding(global::Syncfusion.XForms.Buttons.SfButton.CommandProperty, "ViewDetailsCommand");
			// A locally set dynamic resource outranks style setters, so this text color holds over
			// the InvertButton style applied next.
			__btnViewDetails.SetDynamicResource(global::Syncfusion.XForms.Buttons.SfButton.TextColorProperty, "DarkGray");
			__btnViewDetails.Style = (Style)FindStaticResource("InvertButton");
			__btnViewDetails.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
			// The translation is resolved once, here, with a null service provider.
			__btnViewDetails.Text = (string)((IMarkupExtension)new global::Alvevo.Arclight.Base.UI.Resources.TranslateExtension {Text = "ViewDetails"}).ProvideValue(null);
			__rootgrid.Children.Add(__btnViewDetails);

			var __btnConfirm = new global::Syncfusion.XForms.Buttons.SfButton()
			{
				HorizontalTextAlignment = (global::Xamarin.Forms.TextAlignment)new global::Xamarin.Forms.TextAlignmentConverter().ConvertFromInvariantString("Center"),
				Padding = new global::Xamarin.Forms.Thickness(12),
			};
			global::Xamarin.Forms.Grid.SetColumn(__btnConfirm, 1);
			__btnConfirm.SetBinding(global::Syncfusion.XForms.Buttons.SfButton.CommandProperty, "ConfirmCommand");
			__btnConfirm.Style = (Style)FindStaticResource("PopupButtonStyle");
			__btnConfirm.HorizontalOptions = global::Xamarin.Forms.LayoutOptions.FillAndExpand;
			__btnConfirm.Text = (string)((IMarkupExtension)new global::Alvevo.Arclight.Base.UI.Resources.TranslateExtension {Text = "Confirm"}).ProvideValue(null);
			__rootgrid.Children.Add(__btnConfirm);

			return __rootgrid;
		}

		/// <summary>
		/// Returns null when neither dictionary has the key, so the Style casts that use it give
		/// null rather than throwing.
		/// </summary>
		object FindStaticResource(string key)
		{
			object value;
			// The page is searched first, so a page entry overrides an application entry with the
			// same key.
			if (Resources != null && Resources.TryGetValue(key, out value))
				return value;
			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
				return value;
			return null;
		}
	}
}
#pragma warning restore
