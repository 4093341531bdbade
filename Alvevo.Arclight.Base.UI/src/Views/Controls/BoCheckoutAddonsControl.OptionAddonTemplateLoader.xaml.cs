/*
 * Builds, in code, the view for one dropdown addon: a stack holding a label (translated key plus a
 * red required marker) and a combo box inside a Syncfusion input layout, all bound to the item's
 * binding context. Styles come from FindStaticResource, which searches parentValues before the
 * application resources, so parentValues should be set before LoadDataTemplate is called.
 */
using Syncfusion.XForms.ComboBox;
using Syncfusion.XForms.TextInputLayout;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
	public partial class BoCheckoutAddonsControl : ContentView
	{
		private sealed partial class DropdownAddonTemplateLoader
		{
			/// <summary>
			/// Searched in array order and the first match wins; when null, only application
			/// resources are searched.
			/// </summary>
			internal object[] parentValues;
			internal object LoadDataTemplate()
			{
				StackLayout stackLayout = new StackLayout();
				// A missing key gives null, and casting null to Style leaves the control's default
				// style.
				stackLayout.Style = (Style)FindStaticResource("templateStackStyle");

				Label label = new Label();
				// For example, Key "Gift" gives the AutomationId "titleGift".
				label.SetBinding(Element.AutomationIdProperty, new Binding("Key", stringFormat: "title{0}"));
				label.Style = (Style)FindStaticResource("LabelMain");

				Span span = new Span();
				span.SetBinding(Span.TextProperty, new Binding("TranslatedKey"));

				Span span2 = new Span();
				span2.SetBinding(Span.TextProperty, new Binding("RequiredText"));
				span2.TextColor = Color.Red;

				FormattedString formattedString = new FormattedString();
				formattedString.Spans.Add(span);
				formattedString.Spans.Add(span2);
				label.FormattedText = formattedString;
				stackLayout.Children.Add(label);

				SfTextInputLayout sfTextInputLayout = new SfTextInputLayout();
				// One-way, so the control never writes back to IsOptionEnabled.
				sfTextInputLayout.SetBinding(SfTextInputLayout.IsEnabledProperty, new Binding("IsOptionEnabled", BindingMode.OneWay));
				sfTextInputLayout.Style = (Style)FindStaticResource("InputLayoutCombobox");

				SfComboBox sfComboBox = new SfComboBox();
				sfComboBox.SetBinding(Element.AutomationIdProperty, new Binding("Key", stringFormat: "dropdownSelect{0}"));
				sfComboBox.SetBinding(SfComboBox.DataSourceProperty, new Binding("VisibleCheckoutAddonOptions", BindingMode.OneWay));
				sfComboBox.SetBinding(SfComboBox.SelectedItemProperty, new Binding("Value"));

				sfTextInputLayout.InputView = sfComboBox;
				stackLayout.Children.Add(sfTextInputLayout);
				return stackLayout;
			}

			private object FindStaticResource(string key)
			{
				if (parentValues != null)
				{
					foreach (object parent in parentValues)
					{
						// A parent that holds no such key falls through to the next one.
						if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out object value))
						{
							return value;
						}
						if (parent is ResourceDictionary dictionary && dictionary.TryGetValue(key, out object dictionaryValue))
						{
							return dictionaryValue;
						}
					}
				}
				if (Application.Current != null && Application.Current.Resources != null && Application.Current.Resources.TryGetValue(key, out object appValue))
				{
					return appValue;
				}
				return null;
			}
		}
	}
}
