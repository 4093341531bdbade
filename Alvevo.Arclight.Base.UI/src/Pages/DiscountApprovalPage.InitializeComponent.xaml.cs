/*
 * Builds the discount approval page in code rather than from markup: a top bar showing the bound
 * title, a grid whose first row holds a progress bar shown while IsBusy together with the discount
 * list, and a confirm button below them. The button runs ConfirmCommand and swaps to the
 * ButtonDisabled style while CanConfirm is false. Resources resolve from the page first, then the
 * application.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Resources;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.ProgressBar;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DiscountApprovalPage : BaseContentPage<DiscountApprovalViewModel>
	{
		/// <summary>
		/// The row template is registered in the page resources before the list fetches it, so
		/// FindResource finds it locally.
		/// </summary>
		private void InitializeComponent()
		{
			SetBinding(Page.TitleProperty, new Binding("Title"));
			SetValue(IsTopBarVisibleProperty, true);
			SetValue(NavigationPage.HasNavigationBarProperty, false);

			var discountItemTemplate = new DataTemplate();
			var templateLoader = new DiscountItemTemplateLoader
			{
				parentValues = new object[] { discountItemTemplate, this },
				root = this
			};
			((Xamarin.Forms.Internals.IDataTemplate)discountItemTemplate).LoadTemplate = templateLoader.LoadDataTemplate;
			Resources.Add("DiscountItemTemplate", discountItemTemplate);

			var topBarGrid = new Grid
			{
				RowSpacing = 0d
			};
			topBarGrid.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext.DataContext", source: this));

			var titleLabel = new Label
			{
				Style = (Style)FindResource("HeaderTitleLeft")
			};
			titleLabel.SetBinding(Label.TextProperty, new Binding("Title"));
			topBarGrid.Children.Add(titleLabel);

			SetValue(TopBarContentProperty, topBarGrid);

			var contentGrid = new Grid
			{
				RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("*, Auto"),
				RowSpacing = 0d,
				Style = (Style)FindResource("BaseGrid")
			};

			var progressBar = new SfLinearProgressBar();
			progressBar.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsBusy"));
			contentGrid.Children.Add(progressBar);

			var listView = new SfListView
			{
				AutoFitMode = AutoFitMode.Height,
				IsScrollBarVisible = true
			};
			listView.SetBinding(SfListView.ItemsSourceProperty, new Binding("Items"));
			listView.ItemTemplate = (DataTemplate)FindResource("DiscountItemTemplate");
			listView.LoadMoreOption = LoadMoreOption.AutoOnScroll;
			listView.SetValue(Grid.RowSpacingProperty, 0d);
			listView.SelectionBackgroundColor = Color.Transparent;
			listView.VerticalOptions = LayoutOptions.StartAndExpand;
			contentGrid.Children.Add(listView);

			var confirmButton = new SfButton();
			confirmButton.SetValue(Grid.RowProperty, 1);
			confirmButton.SetBinding(SfButton.CommandProperty, new Binding("ConfirmCommand"));
			confirmButton.Style = (Style)FindResource("MainButton");
			var confirmText = new TranslateExtension
			{
				Converter = (IValueConverter)FindResource("UppercaseConverter"),
				Text = "Confirm"
			};
			confirmButton.Text = (string)((IMarkupExtension)confirmText).ProvideValue(null);

			var disabledTrigger = new DataTrigger(typeof(SfButton))
			{
				Binding = new Binding("CanConfirm"),
				Value = "False"
			};
			disabledTrigger.Setters.Add(new Setter
			{
				Property = VisualElement.StyleProperty,
				Value = FindResource("ButtonDisabled")
			});
			confirmButton.Triggers.Add(disabledTrigger);
			contentGrid.Children.Add(confirmButton);

			Content = contentGrid;
		}

		private object FindResource(string key)
		{
			if (Resources.TryGetValue(key, out var value))
				return value;
			// The application dictionary indexer throws if the key is missing here too.
			return Application.Current.Resources[key];
		}

		/// <summary>
		/// Builds one row of the discount list (a DiscountApprovalItemViewModel): the product, its
		/// quantity, the unit price and the discount, the prices only where the user may see them.
		/// </summary>
		sealed class DiscountItemTemplateLoader
		{
			internal object[] parentValues;
			internal DiscountApprovalPage root;

			/// <summary>
			/// Runs whenever the list needs a new row, so every call creates fresh labels bound by
			/// name to that row's item.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var nameLabel = new Label { FontAttributes = FontAttributes.Bold };
				nameLabel.SetBinding(Label.TextProperty, nameof(DiscountApprovalItemViewModel.ProductDisplayName));
				var quantityLabel = new Label();
				quantityLabel.SetBinding(Label.TextProperty, nameof(DiscountApprovalItemViewModel.QuantityAttributeLabel));
				var priceLabel = new Label();
				priceLabel.SetBinding(Label.TextProperty, nameof(DiscountApprovalItemViewModel.ProductUnitPriceDisplay));
				priceLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(DiscountApprovalItemViewModel.CanViewPrice));
				var discountLabel = new Label();
				discountLabel.SetBinding(Label.TextProperty, nameof(DiscountApprovalItemViewModel.ProductDiscountPercentageLabel));
				discountLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(DiscountApprovalItemViewModel.IsProductDiscounted));
				return new StackLayout { Padding = new Thickness(16, 8), Children = { nameLabel, quantityLabel, priceLabel, discountLabel } };
			}
		}
	}
}
