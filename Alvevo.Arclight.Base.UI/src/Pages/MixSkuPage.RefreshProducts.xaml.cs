#region Using Directives

using System.Linq;

using Alvevo.Arclight.Base.Core.Extensions;
using Alvevo.Arclight.Base.Core.Helpers.Common;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Services;
using Alvevo.Arclight.Base.Core.Translator;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Animations;
using Alvevo.Arclight.Base.UI.Controls;
using Alvevo.Arclight.Base.UI.Helpers;
using Alvevo.Arclight.Base.UI.Services.Dialog;
using Alvevo.SharedLibrary.Helpers.Common;

using FFImageLoading.Forms;
using FFImageLoading.Transformations;

using MvvmCross;

using Syncfusion.SfListView.XForms;

using Xamarin.Forms;

using ItVal = Alvevo.Arclight.Base.Core.ItemViewModels;
using VwMdl = Alvevo.Arclight.Base.Core.ViewModels;
using Gesters = Alvevo.Arclight.Base.UI.Helpers.Gestures;
using System.Collections.Generic;
using Alvevo.Arclight.Base.Core.Constants;
using System;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using System.Reactive.Concurrency;

using ReactiveUI;


#endregion


namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class MixSkuPage : BaseContentPage<VwMdl.MixedSkuCatalogViewModel>
    {
        #region Properties

        private IDisposable bieReference;

        #endregion


        #region Constructor

        public MixSkuPage()
        {
            InitializeComponent();

#if AppHybridYs
            var btnBack = AppResource.GetResource<Button>("HeaderBackButton");
            btnBack.Text = "\xe9cb";
            modifyCartPanel.Margin = new Thickness(15, 100, 15, 150);
#else
            modifyCartPanel.Margin = new Thickness(15, 75, 15, 130);
#endif

            listViewItemsSource.GroupDescriptors.Add(new GroupDescriptor
            {
                PropertyName = "CategoryName",
                KeySelector = (object obj1) =>
                {
                    var item = (obj1 as ItVal.CatalogItemViewModel);

                    if (item.Category != null && !item.Category.CategoryName.IsNullOrWhiteSpace())
                        return item.Category.CategoryName;
                    else
                        return "Others".Translate();
                }
            });

            listViewItemsSource.GroupDescriptors.Add(new GroupDescriptor { PropertyName = "DefaultVariationPriceDisplay" });
            listViewItemsSource.GroupDescriptors.Add(new GroupDescriptor { PropertyName = "IsAddModifyCartVisible" });


            var val = this.BindingContext as VwMdl.MixedSkuCatalogViewModel;
            RefreshProducts(val);

            lblAddOrModify.Text = "Add".Translate();
            var swipeText = new List<string>() { "Variations".Translate(), "Add to cart".Translate() };
            swipeButtonSfListView.RightSwipeButtonText = swipeText;
            swipeButtonSfListView.LeftSwipeButtonText = swipeText;


            bieReference = this.BindingContext
                .WhenAnyValue(r => (r as VwMdl.MixedSkuCatalogViewModel).IsSelectionMode)
                .CombineLatest(this.WhenAnyValue(x => x.modifyCartPanel.Height))
                .DistinctUntilChanged()
                    .Subscribe(value =>
                    {
                        if (value.First)
                        {
                            ContentFrame.Margin = new Thickness(0, 0, 0, modifyCartPanel.Height);
                        }
                        else
                        {
                            ContentFrame.Margin = new Thickness(0, 0, 0, 0);
                        }
                    });

            btnModifyIncrement.CommandTapped = new Command<object>(obj =>
            {
                if (modifyCartPanel.BindingContext == null)
                    return;

                var item = (obj as ItVal.CatalogItemViewModel);
                var qty = item.Quantity + 1;
                if (item.Multiple == 0)
                    item.Multiple = 1;

                var newQty = AppHelpers.GetIncrementValue(qty,
                                                          item.Multiple,
                                                          item.MinimumQty,
                                                          item.High);

                var vm = modifyCartPanel.BindingContext as VwMdl.MixedSkuCatalogViewModel;
                vm.ModifyCartItems.SelectMany(x => x.ProductVariations).ForEach(x => x.Quantity = newQty);
            });

            btnModifyDecrementvent.CommandTapped = new Command<object>(obj =>
            {
                if (modifyCartPanel.BindingContext == null)
                    return;

                var item = (obj as ItVal.CatalogItemViewModel);
                var qty = item.Quantity - 1;
                if (item.Multiple == 0)
                    item.Multiple = 1;

                var newQty = AppHelpers.GetDecrementValue(qty,
                                                         item.Multiple,
                                                         item.MinimumQty);

                var vm = modifyCartPanel.BindingContext as VwMdl.MixedSkuCatalogViewModel;
                vm.ModifyCartItems.SelectMany(x => x.ProductVariations).ForEach(x => x.Quantity = newQty);
            });

            btnAddOrModify.CommandTapped = new Command<object>(async obj =>
            {
                if (modifyCartPanel.BindingContext == null)
                    return;

                var vm = modifyCartPanel.BindingContext as VwMdl.MixedSkuCatalogViewModel;
                var res = await Mvx.IoCProvider.Resolve<IDialogService>()
                               .ShowConfirmation("Proceed to add or modify items?".Translate());

                if (res)
                {
                    vm.AddOrModifyCartItemsCommand?.Execute(null);
                    vm.IsSelectionMode = false;
                }
            });
        }

        #endregion


        #region Methods

        private void RefreshProducts(VwMdl.MixedSkuCatalogViewModel vm)
        {
            if (vm.Items.HasItems())
            {
                foreach (var item in vm.Items)
                {
                    item
                        .WhenAnyValue(i => i.Product,
                                      i => i.SelectedVisibleAttributeOption,
                                      i => i.UomConversionItems,
                                      (i, j, k) => (Product: i, SelectedVisibleAttributeOption: j, UomConversionItems: k))
                        .SubscribeOn(ThreadPoolScheduler.Instance)
                        .Subscribe(value =>
                        {
                            if (item.Parent.IsSelectionMode)
                            {
                                (from pitm in item.Parent.ProductItems
                                 where pitm.Product.IsVariableProduct && pitm.Product.Id == value.Product.Id
                                 select pitm)
                                       .ForEach(x =>
                                       {
                                           var attrs = x.Product.ProductAttributes.Select(x => x.AttributeOption);

                                           x.ProductVariations.ForEach(v =>
                                           {
                                               v.ParentQuantityDisplay = value.Product.IncludesPricingTier && v.Id == value.Product.Id
                                                                       ? $"{value.Product.DefaultPricingTierQuantity}" : "0";

                                               if (value.Product.IncludesUomItem && v.Id == value.Product.Id)
                                               {
                                                   v.Multiple = value.Product.DefaultSmallestUomConversionFactor;

                                                   v.UomConversionItems.Where(x => x.ConversionFactor == value.Product.DefaultSmallestUomConversionFactor)
                                                          .ForEach(x => x.QuantityDisplay = $"{value.Product.DefaultPricingTierQuantity}");
                                               }
                                               else
                                                   v.Multiple = 1;
                                           });

                                           #region Units of measure

                                           if (x.Product.UomConversionAttributes.HasItems())
                                           {
                                               var uomAttr = x.Product.UomConversionAttributes.FirstOrDefault(u => u.IsVisible);

                                               if (uomAttr != null)
                                               {
                                                   if (attrs.Contains(uomAttr.AttributeOption))
                                                   {
                                                       x.UomConversionItems.Where(u => u.ConversionFactor > 1).ForEach(u => u.IsEnabled = false);
                                                       x.UomConversionItems.Where(u => u.ConversionFactor == 1).ForEach(u => u.IsEnabled = true);
                                                   }
                                               }
                                           }

                                           #endregion
                                       });
                            }
                        });
                }
            }
        }

        #endregion
    }
}
