/*
 * Wires a VerifyItemControl to the customer item it displays whenever the control's binding
 * context changes. Each binding path resolves against that new context, so one handler serves
 * every row the control is reused for.
 */
using System;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Views;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class CustomersPageSegmentView : BaseSimpleContentView
    {
        #region VerifyItemControl BindingContext Change Code

        private void OnVerifyItemControlBindingContextChanged(object sender, System.EventArgs e)
        {
            // The handler expects only VerifyItemControl senders; any other sender leaves this
            // null.
            var verifyControl = sender as VerifyItemControl;

            verifyControl.SetBinding(VerifyItemControl.SelectUserCommandProperty, new Binding() { Path = "SelectUserCommand" });
            // TwoWay lets selection changes made inside the control write back to the item's
            // IsSelected.
            verifyControl.SetBinding(VerifyItemControl.IsSelectedProperty, new Binding() { Path = "IsSelected", Mode = BindingMode.TwoWay });
            // The path reaches through the item's Parent, so toggling selection mode from any row
            // updates the parent's IsSelectionMode.
            verifyControl.SetBinding(VerifyItemControl.IsSelectionModeProperty, new Binding() { Path = "Parent.IsSelectionMode", Mode = BindingMode.TwoWay });
            verifyControl.SetBinding(VerifyItemControl.ItemTextProperty, new Binding() { Path = "CompanyName" });
            // IsConsumer also drives the fourth line, so code and phone show or hide together.
            verifyControl.SetBinding(VerifyItemControl.IsSecondLineVisibleProperty, new Binding() { Path = "IsConsumer" });
            verifyControl.SetBinding(VerifyItemControl.SecondLineTextProperty, new Binding() { Path = "Code" });
            verifyControl.SetBinding(VerifyItemControl.IsFourthLineVisibleProperty, new Binding() { Path = "IsConsumer" });
            verifyControl.SetBinding(VerifyItemControl.FourthLineTextProperty, new Binding() { Path = "Phone" });
            verifyControl.SetBinding(VerifyItemControl.ThirdLineTextProperty, new Binding() { Path = "FullName" });
            verifyControl.SetBinding(VerifyItemControl.RolesTextProperty, new Binding() { Path = "RolesString" });
            verifyControl.SetBinding(VerifyItemControl.FifthLineTextProperty, new Binding() { Path = "PriceTagsString" });
            verifyControl.SetBinding(VerifyItemControl.IsSixthLineVisibleProperty, new Binding() { Path = "HasRemark" });
            verifyControl.SetBinding(VerifyItemControl.SixthLineTextProperty, new Binding() { Path = "Remark" });
            // CreditStatus feeds both this property and the colour property below with no
            // converter, so the colour property receives the raw status value.
            verifyControl.SetBinding(VerifyItemControl.CustomerCreditStatusProperty, new Binding() { Path = "CreditStatus" });
            verifyControl.SetBinding(VerifyItemControl.CreditStatusColorProperty, new Binding() { Path = "CreditStatus" });
            verifyControl.SetBinding(VerifyItemControl.IsVerifyButtonVisibleProperty, new Binding() { Path = "IsVerifyButtonVisible" });
            verifyControl.SetBinding(VerifyItemControl.VerifyCommandProperty, new Binding() { Path = "VerifyCommand" });
            verifyControl.SetBinding(VerifyItemControl.VerifyItemTextProperty, new Binding() { Path = "CompanyName" });
            // Path "." passes the whole bound item as the parameter, so VerifyCommand receives the
            // customer item itself.
            verifyControl.SetBinding(VerifyItemControl.VerifyCommandParameterProperty, new Binding() { Path = "." });
        }

        #endregion
    }
}
