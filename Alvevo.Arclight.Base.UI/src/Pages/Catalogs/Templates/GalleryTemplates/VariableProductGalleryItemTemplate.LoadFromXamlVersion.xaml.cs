/*
 * Constructs a content view from its XAML and defines two code-built data templates. One template
 * is a swipeable tab view whose single tab hosts a control template looked up by key. The other is
 * a content view that mirrors this view's binding context and shows a resource view. Resources are
 * found through a helper that checks this view's dictionary, then the application's.
 */
using Syncfusion.XForms.TabView;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages.Catalogs.Templates.GalleryTemplates
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class VariableProductGalleryItemTemplate : ContentView
	{
		public VariableProductGalleryItemTemplate ()
		{
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(VariableProductGalleryItemTemplate));
		}

		private DataTemplate CreateProductTabTemplate()
		{
			// The lambda runs each time the template creates an item, so resource lookups happen
			// then, not when the template is made.
			return new DataTemplate(() =>
			{
				var tabView = new SfTabView
				{
					StyleId = "Tab"
				};

				// A missing key or a non-Color value leaves the default background.
				if (FindResource("VeryLightGray") is Color background)
				{
					tabView.BackgroundColor = background;
				}

				tabView.EnableSwiping = true;
				tabView.SelectedIndex = 1;
				tabView.TabHeaderPosition = TabHeaderPosition.Top;
				tabView.TabHeight = 2d;
				tabView.VerticalOptions = LayoutOptions.FillAndExpand;
				tabView.VisibleHeaderCount = 2;

				var indicatorSettings = new SelectionIndicatorSettings
				{
					AnimationDuration = 500,
					Position = SelectionIndicatorPosition.Fill
				};
				((IDynamicResourceHandler)indicatorSettings).SetDynamicResource(SelectionIndicatorSettings.ColorProperty, "DarkSuccessColor");
				tabView.SelectionIndicatorSettings = indicatorSettings;

				var productInfoView = new ContentView
				{
					ControlTemplate = FindResource("productInfoTemplate") as ControlTemplate
				};

				var tabItem = new SfTabItem
				{
					Content = productInfoView
				};
				tabView.Items.Add(tabItem);

				return tabView;
			});
		}

		private DataTemplate CreateProductInfoTemplate()
		{
			return new DataTemplate(() =>
			{
				var productInfoView = new ContentView();
				// Binding to this view keeps the inner view on this view's BindingContext, not the
				// item's.
				productInfoView.SetBinding(BindingContextProperty, new Binding("BindingContext", source: this));
				// Content stays null when the key is missing or the value is not a View.
				productInfoView.Content = FindResource("productInfo") as View;
				return productInfoView;
			});
		}

		/// <summary>
		/// Local keys shadow application keys; returns null when neither dictionary has the key.
		/// </summary>
		private object FindResource(string key)
		{
			if (Resources != null && Resources.TryGetValue(key, out var value))
			{
				return value;
			}

			if (Application.Current?.Resources != null && Application.Current.Resources.TryGetValue(key, out value))
			{
				return value;
			}

			return null;
		}
	}
}
