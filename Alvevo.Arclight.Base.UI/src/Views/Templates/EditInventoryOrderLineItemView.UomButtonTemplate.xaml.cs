/*
 * Builds the item template for a row of pill-shaped buttons. Each button shows its item's Name,
 * sends that item to a selection command reached through this view, and turns grey while the
 * item's IsSelected is false. Colours and the font come from GetResource, which checks this view's
 * resources before the application's.
 */
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.ViewModels;

using Syncfusion.XForms.Border;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TextInputLayout;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    public partial class EditInventoryOrderLineItemView : ContentView
    {
		private DataTemplate CreateUomButtonTemplate ()
		{
			// The factory runs once for each rendered item, so every item gets its own button and
			// trigger, and bindings without a source resolve against that item.
			return new DataTemplate (() =>
			{
				var button = new SfButton ();
				button.SetValue (SfButton.PaddingProperty, new Thickness (0d));
				button.AutomationId = "btnUOM";
				button.BackgroundColor = (Color)GetResource ("BackgroundSuccessColor");
				button.BorderColor = (Color)GetResource ("DarkSuccessColor");
				button.BorderWidth = 1d;
				// The explicit source resolves the command path on this view, not on the item; the
				// "." parameter binding then passes the whole item to the command.
				button.SetBinding (SfButton.CommandProperty, new Binding ("IEditInventoryOrderLineItemViewModelParent.SelectProductVariationCommand", source: this));
				button.SetBinding (SfButton.CommandParameterProperty, new Binding ("."));
				button.SetValue (SfBorder.CornerRadiusProperty, new Thickness (30d));
				button.FontFamily = (string)GetResource ("Montserrat-SemiBold");
				button.FontSize = 12d;
				button.SetValue (SfBorder.HasShadowProperty, false);
				button.HeightRequest = 35d;
				button.HorizontalOptions = LayoutOptions.Center;
				button.SetBinding (SfButton.TextProperty, new Binding ("Name"));
				button.TextColor = (Color)GetResource ("DarkSuccessColor");
				button.WidthRequest = 60d;

				// These setters apply only while IsSelected matches False; otherwise the success
				// colours set above stay in effect.
				var notSelectedTrigger = new DataTrigger (typeof (SfButton))
				{
					Binding = new Binding ("IsSelected"),
					Value = "False"
				};
				notSelectedTrigger.Setters.Add (new Setter { Property = SfButton.BackgroundColorProperty, Value = GetResource ("Gray-100") });
				notSelectedTrigger.Setters.Add (new Setter { Property = SfButton.BorderColorProperty, Value = GetResource ("Gray-100") });
				notSelectedTrigger.Setters.Add (new Setter { Property = SfButton.TextColorProperty, Value = GetResource ("DarkGray") });
				button.Triggers.Add (notSelectedTrigger);

				return button;
			});
		}

		private object GetResource (string key)
		{
			// A key defined on this view wins over the same key in application resources.
			if (Resources != null && Resources.TryGetValue (key, out var value))
				return value;

			var appResources = Application.Current?.Resources;
			if (appResources != null && appResources.TryGetValue (key, out value))
				return value;

			// A key found in neither dictionary yields null.
			return null;
		}
	}
}
