/*
 * Adds a bindable boolean flag to the page, defaulting to false, so bindings and styles can set
 * and observe it.
 */
using System.Reactive;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models.WordPress;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Converters;
using MvvmCross.Forms.Presenters.Attributes;
using MvvmCross.Forms.Views;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;

namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class ItemDetailsPage : BaseContentPage<ItemDetailsViewModel>
    {
        /// <summary>
        /// The registered name matches the property's name, so bindings that refer to
        /// IsShowingSearchView resolve to this stored value.
        /// </summary>
        public static readonly BindableProperty IsShowingSearchViewProperty =
            BindableProperty.Create(nameof(IsShowingSearchView), typeof(bool), typeof(ItemDetailsPage), false);

        /// <summary>
        /// Bindings write through SetValue directly, so any logic added to this setter would not
        /// run for bound updates.
        /// </summary>
        public bool IsShowingSearchView
        {
            get { return (bool)GetValue(IsShowingSearchViewProperty); }
            set { SetValue(IsShowingSearchViewProperty, value); }
        }
    }
}
