/*
 * Builds a payment-method card in code: a header whose add label binds to this control, a
 * separator, and two lists over PaymentMethods, one editable and one read-only, with
 * IsAddButtonVisible choosing which shows.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ScriptObjects;
using Alvevo.Arclight.Base.UI.Resources;
using Humanizer;
using ReactiveUI;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
	public partial class MultiPaymentMethods : StackLayout
	{
		private MultiPaymentMethods ThisControl;
		private StackLayout cartPaymentMethod;

		public MultiPaymentMethods()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			ThisControl = this;
			StyleId = "ThisControl";
			Spacing = 0;
			Style = GetResource<Style>("StackLayoutOrderCard");

			var header = new StackLayout
			{
				Style = GetResource<Style>("StackLayoutOrderCardTitle")
			};

			var iconLabel = new Label
			{
				Padding = new Thickness(0, 0, 8, 0),
				FontSize = 20,
				Style = GetResource<Style>("IconFontArclight"),
				Text = "\uE854"
			};
			header.Children.Add(iconLabel);

			var titleLabel = new Label
			{
				AutomationId = "titlePaymentMethod",
				HorizontalOptions = LayoutOptions.StartAndExpand,
				Style = GetResource<Style>("LabelMain"),
				Text = Translate("PaymentMethod"),
				VerticalTextAlignment = TextAlignment.Center
			};
			header.Children.Add(titleLabel);

			var addLabel = new Label
			{
				AutomationId = "btnSelectPaymentMethod",
				Style = GetResource<Style>("LabelMain"),
				Text = Translate("Add", GetResource<IValueConverter>("UppercaseConverter")),
				VerticalTextAlignment = TextAlignment.Center
			};
			addLabel.SetBinding(TouchEffect.CommandProperty, new Binding("AddPaymentMethodCommand", source: this));
			addLabel.SetValue(TouchEffect.NativeAnimationProperty, true);
			addLabel.SetValue(TouchEffect.NativeAnimationColorProperty, GetResource<Color>("RippleColor"));
			addLabel.SetBinding(IsEnabledProperty, new Binding("HasCustomer", source: this));
			addLabel.SetBinding(IsVisibleProperty, new Binding("IsAddButtonVisible", source: this));
			addLabel.SetBinding(Label.TextColorProperty, new Binding("HasCustomer", converter: GetResource<IValueConverter>("SelectionColorConverter"), source: this));
			header.Children.Add(addLabel);

			Children.Add(header);

			var separator = new BoxView
			{
				BackgroundColor = GetResource<Color>("VeryLightGray"),
				HeightRequest = 1
			};
			separator.SetBinding(IsVisibleProperty, new Binding("HasPaymentMethodItems", source: this));
			Children.Add(separator);

			cartPaymentMethod = new StackLayout
			{
				StyleId = "cartPaymentMethod",
				Spacing = 0
			};
			cartPaymentMethod.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("PaymentMethods", source: this));
			cartPaymentMethod.SetBinding(IsVisibleProperty, new Binding("IsAddButtonVisible", source: this));
			BindableLayout.SetItemTemplate(cartPaymentMethod, new DataTemplate(LoadEditablePaymentMethodTemplate));
			Children.Add(cartPaymentMethod);

			var readOnlyPaymentMethods = new StackLayout
			{
				Spacing = 0
			};
			readOnlyPaymentMethods.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("PaymentMethods", source: this));
			readOnlyPaymentMethods.SetBinding(IsVisibleProperty, new Binding("IsAddButtonVisible", converter: GetResource<IValueConverter>("InverseBoolConverter"), source: this));
			BindableLayout.SetItemTemplate(readOnlyPaymentMethods, new DataTemplate(LoadReadOnlyPaymentMethodTemplate));
			Children.Add(readOnlyPaymentMethods);
		}

		/// <summary>
		/// Throws when the key is absent from application resources or holds another type.
		/// </summary>
		private static T GetResource<T>(string key)
		{
			return (T)Application.Current.Resources[key];
		}

		private static string Translate(string text, IValueConverter converter = null)
		{
			var extension = new TranslateExtension
			{
				Text = text,
				Converter = converter
			};
			return (string)((IMarkupExtension)extension).ProvideValue(null);
		}
	}
}
