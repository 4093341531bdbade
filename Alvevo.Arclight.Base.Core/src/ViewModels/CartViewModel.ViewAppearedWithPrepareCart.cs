/*
 * Runs the cart's first-appearance setup: the base appearance logic always runs, but the cart is
 * only prepared the first time, in the background, and then wired to react to item changes in
 * either sales-return or normal mode.
 */
namespace Alvevo.Arclight.Base.Core.ViewModels
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using System.Linq.Expressions;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using Alvevo.Arclight.Base.Core.Enums;
    using Alvevo.Arclight.Base.Core.ItemViewModels;
    using Alvevo.Arclight.Base.Core.ItemViewModels.Interfaces;
    using Alvevo.Arclight.Base.Core.Models.Alvevo;
    using Alvevo.Arclight.Base.Core.Models.WordPress;
    using Alvevo.Arclight.Base.Core.Models.WordPress.CloudSettings;
    using Alvevo.Arclight.Base.Core.Models.WordPress.SiteMeta;
    using Alvevo.Arclight.Base.Core.Repositories;
    using Alvevo.Arclight.Base.Core.Services;
    using Alvevo.Arclight.Base.Core.Services.Validators;
    using Alvevo.Arclight.Base.Core.ViewModels.Parameters;
    using Humanizer;
    using MvvmCross.ViewModels;
    using ReactiveUI;
    using Xamarin.Forms;

    public partial class CartViewModel : BasePriceViewModel<CartParameter>, IAddToCartContainer, IPriceEditorConsumer
    {
        public override void ViewAppeared()
        {
            base.ViewAppeared();

            // The flag is set before the background work starts, so a repeated appearance returns
            // here instead of preparing again or subscribing twice.
            if (HasViewAppeared)
            {
                return;
            }

            HasViewAppeared = true;

            RunInBackground(async () =>
            {
                try
                {
                    // Subscriptions start only after preparation finishes; if it throws, neither
                    // subscription is made and the counter stays unchanged.
                    await PrepareCartAsync();

                    if (IsSalesReturnMode)
                    {
                        SubscribeToChangesToItemsSalesReturn();
                    }
                    else
                    {
                        SubscribeToChangesToItems();
                    }

                    ViewAppearedCount += 1;
                }
                catch (Exception ex)
                {
                    await HandleExceptionAsync(ex);
                }

                // Reached after success and after a handled exception alike, because it sits
                // outside the try block.
                GC.Collect();
            });
        }
    }
}
