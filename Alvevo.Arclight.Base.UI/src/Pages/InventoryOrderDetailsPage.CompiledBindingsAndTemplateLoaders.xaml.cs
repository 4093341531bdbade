/*
 * Static accessors read and write single properties of an InventoryOrderDetailsViewModel for the
 * page's typed bindings, and a nested loader builds the view used for each order note. Each Get
 * method pairs the property value with a flag that is true when the view model is non-null, and
 * returns the tuple default when it is null. Each Set method writes only when the view model is
 * non-null. The matching Source methods return the view model itself, so the reported source and
 * the object the getter reads are the same instance. Three getters with different names all read
 * RestoreToCartCommand and so yield one command instance.
 */
using System;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Views.Templates;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;



namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class InventoryOrderDetailsPage : BaseContentPage<InventoryOrderDetailsViewModel>
    {
        /// <summary>
        /// Writes the string into CreatedAt only when e is non-null; a null view model makes the
        /// call return with no effect instead of raising a NullReferenceException here.
        /// </summary>
        private static void SetCreatedAt(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e, global::System.String i) {
            // s is the same reference as e: the null test is made on e, and s is only dereferenced
            // inside the guarded branch.
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                s.CreatedAt = i;
            }
        }

        /// <summary>
        /// Returns e unchanged, null included, so the source object for CreatedAt is the view model
        /// itself rather than some object nested inside it.
        /// </summary>
        private static Object CreatedAtSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// For a non-null view model this returns (HasUpdatedAt, true); for null, default gives
        /// (false, false), where the second false means the value could not be read, not that the
        /// property is false.
        /// </summary>
        private static (global::System.Boolean, global::System.Boolean) GetHasUpdatedAt(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.HasUpdatedAt , true );
            }
            return default;
        }

        private static Object HasUpdatedAtSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// A null view model gives (null, false), which a caller can tell apart from a view model
        /// whose UpdatedAt is null, since that case returns (null, true).
        /// </summary>
        private static (global::System.String, global::System.Boolean) GetUpdatedAt(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.UpdatedAt , true );
            }
            return default;
        }

        /// <summary>
        /// Null-guarded write into UpdatedAt, the same pattern as SetCreatedAt.
        /// </summary>
        private static void SetUpdatedAt(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e, global::System.String i) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                s.UpdatedAt = i;
            }
        }

        private static Object UpdatedAtSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Reads HasPackedByName with the same null handling as GetHasUpdatedAt: (value, true) for
        /// a view model, (false, false) without one.
        /// </summary>
        private static (global::System.Boolean, global::System.Boolean) GetHasPackedByName(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.HasPackedByName , true );
            }
            return default;
        }

        private static Object HasPackedByNameSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Returns (PackedByName, true), or (null, false) when there is no view model.
        /// </summary>
        private static (global::System.String, global::System.Boolean) GetPackedByName(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.PackedByName , true );
            }
            return default;
        }

        /// <summary>
        /// Writes back into PackedByName; skipped entirely when e is null.
        /// </summary>
        private static void SetPackedByName(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e, global::System.String i) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                s.PackedByName = i;
            }
        }

        private static Object PackedByNameSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// HasPackedAt, PackedAt and their Set and Source methods below repeat the flag, text,
        /// setter and source pattern used for UpdatedAt and PackedByName.
        /// </summary>
        private static (global::System.Boolean, global::System.Boolean) GetHasPackedAt(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.HasPackedAt , true );
            }
            return default;
        }

        private static Object HasPackedAtSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        private static (global::System.String, global::System.Boolean) GetPackedAt(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.PackedAt , true );
            }
            return default;
        }

        private static void SetPackedAt(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e, global::System.String i) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                s.PackedAt = i;
            }
        }

        private static Object PackedAtSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Reads HasOrderRemark; a null view model yields (false, false).
        /// </summary>
        private static (global::System.Boolean, global::System.Boolean) GetHasOrderRemark(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.HasOrderRemark , true );
            }
            return default;
        }

        private static Object HasOrderRemarkSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Unlike every other getter here, this does not test e: it returns (e, true) even when e
        /// is null, so the flag reports a successful read and the value passed on is null.
        /// </summary>
        private static (global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel, global::System.Boolean) GetViewModel(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return ( e , true );
        }

        /// <summary>
        /// Reads OrderRemark; null e yields (null, false).
        /// </summary>
        private static (global::System.String, global::System.Boolean) GetOrderRemark(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.OrderRemark , true );
            }
            return default;
        }

        /// <summary>
        /// Reads IsOrderNotesVisible with the usual null handling.
        /// </summary>
        private static (global::System.Boolean, global::System.Boolean) GetIsOrderNotesVisible(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.IsOrderNotesVisible , true );
            }
            return default;
        }

        private static Object IsOrderNotesVisibleSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// For a null view model default gives (0, false); a view model that really has no notes
        /// gives (0, true), so only the flag separates "not read" from "zero".
        /// </summary>
        private static (global::System.Int32, global::System.Boolean) GetOrderNotesCount(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.OrderNotesCount , true );
            }
            return default;
        }

        /// <summary>
        /// Writes an Int32 count back into OrderNotesCount; ignored when e is null.
        /// </summary>
        private static void SetOrderNotesCount(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e, global::System.Int32 i) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                s.OrderNotesCount = i;
            }
        }

        private static Object OrderNotesCountSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Reads IsViewAllAvailable; null e yields (false, false).
        /// </summary>
        private static (global::System.Boolean, global::System.Boolean) GetIsViewAllAvailable(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.IsViewAllAvailable , true );
            }
            return default;
        }

        /// <summary>
        /// IsViewAllAvailable is the only Boolean property in these accessors that also has a
        /// setter, so it is the only flag that a binding can write back into the view model.
        /// </summary>
        private static void SetIsViewAllAvailable(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e, global::System.Boolean i) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                s.IsViewAllAvailable = i;
            }
        }

        private static Object IsViewAllAvailableSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Returns the ICommand reference held by the view model, or (null, false) when there is no
        /// view model.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, global::System.Boolean) GetViewAllNotesCommand(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.ViewAllNotesCommand , true );
            }
            return default;
        }

        private static Object ViewAllNotesCommandSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Returns the same ObservableCollection instance the view model holds, not a new one, so
        /// items added to it later raise CollectionChanged on the instance already handed out.
        /// </summary>
        private static (global::System.Collections.ObjectModel.ObservableCollection<global::Alvevo.Arclight.Base.Core.ItemViewModels.OrderNoteItemViewModel>, global::System.Boolean) GetOrderNotesMini(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.OrderNotesMini , true );
            }
            return default;
        }

        /// <summary>
        /// Replaces the whole collection on the view model; a null collection is stored as given,
        /// and only a null view model is skipped.
        /// </summary>
        private static void SetOrderNotesMini(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e, global::System.Collections.ObjectModel.ObservableCollection<global::Alvevo.Arclight.Base.Core.ItemViewModels.OrderNoteItemViewModel> i) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                s.OrderNotesMini = i;
            }
        }

        private static Object OrderNotesMiniSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Reads IsFooterVisible; null e yields (false, false).
        /// </summary>
        private static (global::System.Boolean, global::System.Boolean) GetIsFooterVisible(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.IsFooterVisible , true );
            }
            return default;
        }

        private static Object IsFooterVisibleSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Reads IsPlaceOrderFooterVisible; null e yields (false, false).
        /// </summary>
        private static (global::System.Boolean, global::System.Boolean) GetIsPlaceOrderFooterVisible(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.IsPlaceOrderFooterVisible , true );
            }
            return default;
        }

        private static Object IsPlaceOrderFooterVisibleSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Reads RestoreToCartCommand; GetOrderAgainRestoreToCartCommand and GetRestoreDraftCommand
        /// read the same property, so all three return one command instance.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, global::System.Boolean) GetRestoreToCartCommand(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.RestoreToCartCommand , true );
            }
            return default;
        }

        /// <summary>
        /// Reads IsPlaceThisOrderAgainVisible; null e yields (false, false).
        /// </summary>
        private static (global::System.Boolean, global::System.Boolean) GetIsPlaceThisOrderAgainVisible(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.IsPlaceThisOrderAgainVisible , true );
            }
            return default;
        }

        /// <summary>
        /// Reads IsEditOrderAgainVisible; null e yields (false, false).
        /// </summary>
        private static (global::System.Boolean, global::System.Boolean) GetIsEditOrderAgainVisible(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.IsEditOrderAgainVisible , true );
            }
            return default;
        }

        private static Object IsEditOrderAgainVisibleSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Returns EditOrderCommand, or (null, false) when there is no view model.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, global::System.Boolean) GetEditOrderCommand(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.EditOrderCommand , true );
            }
            return default;
        }

        private static Object EditOrderCommandSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Despite the name, the value comes from RestoreToCartCommand, the same property
        /// GetRestoreToCartCommand reads.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, global::System.Boolean) GetOrderAgainRestoreToCartCommand(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.RestoreToCartCommand , true );
            }
            return default;
        }

        private static Object OrderAgainRestoreToCartCommandSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Reads IsOrderAgainVisible; null e yields (false, false).
        /// </summary>
        private static (global::System.Boolean, global::System.Boolean) GetIsOrderAgainVisible(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.IsOrderAgainVisible , true );
            }
            return default;
        }

        private static Object IsOrderAgainVisibleSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Reads IsConfirmManufactureButtonVisible; null e yields (false, false).
        /// </summary>
        private static (global::System.Boolean, global::System.Boolean) GetIsConfirmManufactureButtonVisible(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.IsConfirmManufactureButtonVisible , true );
            }
            return default;
        }

        private static Object IsConfirmManufactureButtonVisibleSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Typed as Xamarin.Forms.Command rather than ICommand to match the property's declared
        /// type; a Command still implements ICommand, so it can be assigned wherever an ICommand is
        /// expected.
        /// </summary>
        private static (global::Xamarin.Forms.Command, global::System.Boolean) GetConfirmStockItemAssemblyCommand(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.ConfirmStockItemAssemblyCommand , true );
            }
            return default;
        }

        private static Object ConfirmStockItemAssemblyCommandSource(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            return e;
        }

        /// <summary>
        /// Also reads RestoreToCartCommand, so whatever is bound through this getter receives the
        /// same command as the restore-to-cart binding.
        /// </summary>
        private static (global::System.Windows.Input.ICommand, global::System.Boolean) GetRestoreDraftCommand(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.RestoreToCartCommand , true );
            }
            return default;
        }

        /// <summary>
        /// Reads IsRestoreDraftOrderVisible; null e yields (false, false).
        /// </summary>
        private static (global::System.Boolean, global::System.Boolean) GetIsRestoreDraftOrderVisible(global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel e) {
            global::Alvevo.Arclight.Base.Core.ViewModels.InventoryOrderDetailsViewModel s = e;
            if (e != null) {
                return ( s.IsRestoreDraftOrderVisible , true );
            }
            return default;
        }

        /// <summary>
        /// Builds the view for one order note each time the data template needs a new item.
        /// </summary>
        sealed class OrderNoteTemplateLoader
        {
            internal Object[] parentValues;
            internal InventoryOrderDetailsPage root;

            /// <summary>
            /// Creates a new OrderNoteItemView on every call, so each templated note gets its own
            /// view instance, its own name scope and its own bindings.
            /// </summary>
            internal Object LoadDataTemplate()
            {
                var orderNoteTemplate = new OrderNoteItemView();
                // A fresh NameScope per view keeps the name registered below from colliding when
                // several notes are built.
                INameScope nameScope = new NameScope();
                NameScope.SetNameScope(orderNoteTemplate, nameScope);
                nameScope.RegisterName("OrderNoteTemplate", orderNoteTemplate);
                // StyleId is filled only when the view has none, so a value the view sets for
                // itself is kept.
                if (orderNoteTemplate.StyleId == null) {
                    orderNoteTemplate.StyleId = "OrderNoteTemplate";
                }

                // FindAncestorBindingContext walks up the visual tree to the first ancestor whose
                // BindingContext is an OrderViewModel, and AttachmentCommand is bound to that
                // object's ViewAttachmentCommand instead of to the note's own BindingContext.
                var orderSource = new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(OrderViewModel));
                orderNoteTemplate.SetBinding(OrderNoteItemView.AttachmentCommandProperty, new Binding("ViewAttachmentCommand", source: orderSource));
                // IsExpandable is set as a fixed value, not a binding, so every note view built
                // here starts non-expandable.
                orderNoteTemplate.SetValue(OrderNoteItemView.IsExpandableProperty, false);
                return orderNoteTemplate;
            }
        }

        sealed partial class ItemTemplateLoader
        {
            internal Object[] parentValues;
            internal InventoryOrderDetailsPage root;
        }
    }
}
