/*
 * Builds the stock count details page from the XAML resource that the assembly attribute
 * registers, then finds each named element in that layout and keeps it in a field for the page's
 * code. The MvvmCross attribute shows the page inside a navigation page, and the base class ties
 * it to StockCountDetailsViewModel.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MvvmCross.Forms.Presenters.Attributes;
using Syncfusion.ListView.XForms;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.TabView;
using Alvevo.Arclight.Base.Core.ViewModels;
using SfAvatarView = Syncfusion.XForms.AvatarView.SfAvatarView;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.UI.Views.Controls;

[assembly:global::Xamarin.Forms.Xaml.XamlResourceIdAttribute("Alvevo.Arclight.Base.UI.Pages.StockCountDetailsPage.xaml", "Pages/StockCountDetailsPage.xaml", typeof(global::Alvevo.Arclight.Base.UI.Pages.StockCountDetailsPage))]

namespace Alvevo.Arclight.Base.UI.Pages
{
    [global::MvvmCross.Forms.Presenters.Attributes.MvxContentPagePresentationAttribute(WrapInNavigationPage = true)]
    [global::Xamarin.Forms.Xaml.XamlFilePathAttribute("Pages/StockCountDetailsPage.xaml")]
    public partial class StockCountDetailsPage : BaseContentPage<StockCountDetailsViewModel>
	{
        /// <summary>
        /// Must run before any of these fields are read. Each lookup uses the x:Name from the XAML,
        /// so a renamed element leaves its field null, and an element of another type makes the
        /// cast fail.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
		private void __InitComponentRuntime()
		{
			// Builds the element tree and its names first; without it, every lookup below would
			// find nothing.
			global::Xamarin.Forms.Xaml.Extensions.LoadFromXaml(this, typeof(StockCountDetailsPage));
			// The field's type is the base page class, so the element named "This" must be of that
			// type.
			this.This = this.FindByName<global::Alvevo.Arclight.Base.UI.Pages.BaseContentPage<Alvevo.Arclight.Base.Core.ViewModels.StockCountDetailsViewModel>>("This");
			this.boFilters = this.FindByName<global::Alvevo.Arclight.Base.UI.Views.Controls.BoFiltersControl>("boFilters");
			this.AttachmentPanelBg = this.FindByName<global::Xamarin.Forms.StackLayout>("AttachmentPanelBg");
			this.AttachmentPanel = this.FindByName<global::Xamarin.Forms.StackLayout>("AttachmentPanel");
			this.DeviceFiles = this.FindByName<global::Xamarin.Forms.StackLayout>("DeviceFiles");
			this.Device = this.FindByName<global::Xamarin.Forms.StackLayout>("Device");
			this.Camera = this.FindByName<global::Xamarin.Forms.StackLayout>("Camera");
			this.Avatar = this.FindByName<global::Syncfusion.XForms.AvatarView.SfAvatarView>("Avatar");
			this.segmentedControl = this.FindByName<global::Syncfusion.XForms.Buttons.SfSegmentedControl>("segmentedControl");
			this.Tab = this.FindByName<global::Syncfusion.XForms.TabView.SfTabView>("Tab");
			this.SummaryItemsListView = this.FindByName<global::Syncfusion.ListView.XForms.SfListView>("SummaryItemsListView");
		}
    }
}
