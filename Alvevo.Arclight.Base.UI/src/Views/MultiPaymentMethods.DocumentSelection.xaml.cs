/*
 * A StackLayout whose payment-method picker, document picker, amount, date and remark controls are
 * bound to the ValueDateInputViewModel held in AttachObject. Assigning AttachObject stores the
 * object, raises AttachObjectUpdated when a non-null object is replaced, and, for a
 * ValueDateInputViewModel, binds each control to one of its displayed property values through
 * ControlBindHelper. The document list comes from the CreateQuotationPageModel found in
 * Cbo_Documents' BindingContext. Picking a non-blank payment method builds a new view model and
 * assigns it to AttachObject, which runs the binding again. Picking a document raises
 * CurrentdocmentItemChanged. Validate checks the transaction amount against the selected
 * document's outstanding amount and reports the outcome through ValidateBindableProperty.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Syncfusion.SfNumericUpDown.XForms;
using Syncfusion.SfComboBox.XForms;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.Models;
using Alvevo.Arclight.Base.UI.Controls;
using Alvevo.SharedLibrary.BaseClasses;
using Alvevo.Arclight.Base.Core.PageModels;
using Alvevo.SharedLibrary.Enums;
using System.ComponentModel;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiPaymentMethods : StackLayout
    {
        #region 定义attachObject

        /// <summary>
        /// Backing field for AttachObject; it stays null until the first assignment.
        /// </summary>
        private object attachObject;

        public object AttachObject
        {
            get { return this.attachObject; }

            set
            {
                // Captured before the assignment so the event fires only when a non-null object is
                // replaced. A first assignment from null, or assigning an equal value, raises
                // nothing.
                var shouldForceRaiseEvent = attachObject != null;
                if (!Equals(attachObject, value))
                {
                    var previousObject = attachObject;
                    attachObject = value;
                    if (shouldForceRaiseEvent)
                        AttachObjectUpdated?.Invoke(this, Tuple.Create(previousObject, value));
                }
                // This runs on every assignment, even one with an equal value, as long as the
                // stored object is a ValueDateInputViewModel. Null or any other type skips all the
                // bindings below.
                if (attachObject is ValueDateInputViewModel)
                {
                    #region 结算方式
                    // If any of these four bindings throws, the remaining ones in the block are
                    // skipped and the exception is discarded. The bindings after the block still
                    // run.
                    try
                    {
                        // Binds this control's Remark to the PaymentRemarks value; the setter
                        // lambda writes the incoming value back under the same key.
                        ControlBindHelper.BindProperty(this,
                                ((ValueDateInputViewModel)attachObject).GetDisplayedPropertyValue(
                                            ParameterNames.LocalisationPropertyNames.PaymentRemarks), x => x.Remark,
                                         setter: (o, s) =>
                                         { ((ValueDateInputViewModel)o).SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.PaymentRemarks, s); }
                                                                    );
                        ControlBindHelper.BindProperty(Cbo_Payment,
                                ((ValueDateInputViewModel)attachObject).GetDisplayedPropertyValue(
                                            ParameterNames.LocalisationPropertyNames.PaymentMethodName), x => x.SelectedName,
                                            setter: (o, s) =>
                                            {
                                                // The setter ignores the incoming value. It compares
                                                // the stored name with the combo text and, when they
                                                // differ, calls the selection handler directly with
                                                // null arguments. That handler rebuilds a view model
                                                // from the current selection and assigns it to
                                                // AttachObject.
                                                if (((ValueDateInputViewModel)o).GetDisplayedPropertyValue(
                                                        ParameterNames.LocalisationPropertyNames.PaymentMethodName) != Cbo_Payment.Text)
                                                {
                                                    Cbo_Payment_SelectionChanged(null, null);
                                                }
                                            }
                                        );
                        ControlBindHelper.BindProperty(Cbo_Documents,
                                ((ValueDateInputViewModel)attachObject).DocumentToDetail.Document,
                                                x => x.SelectedItem,
                                                setter: (o, s) =>
                                                {
                                                    // Skips an empty selection before the cast below.
                                                    if (Cbo_Documents.SelectedItem != null)
                                                    {
                                                        // Only a currency mismatch between the stored
                                                        // document and the picked one passes on the change.
                                                        // It does so by raising CurrentdocmentItemChanged
                                                        // through the handler.
                                                        if (((ValueDateInputViewModel)o).DocumentToDetail.Document.CurrencyCode != ((DocumentItemViewModel)Cbo_Documents.SelectedItem).CurrencyCode)
                                                        {
                                                            Cbo_Documents_SelectionChanged(null, null);
                                                        }
                                                    }
                                                }


                                        );

                        // The format puts the selected document's currency symbol in front of the
                        // two-decimal total. For example, symbol "Rs" and 1234.5 give "Rs
                        // 1,234.50" under a culture that groups with commas; with no document
                        // selected the string starts with a space.
                        ControlBindHelper.BindProperty(Lbl_Amount,
                            ((ValueDateInputViewModel)attachObject).GetDisplayedPropertyValue(
                                        ParameterNames.LocalisationPropertyNames.TotalAmount), x => x.Text,
                                    stringFormat: x => $@"{(Cbo_Documents.SelectedItem as DocumentItemViewModel)?.CurrencySymbol} {x:N2}");
                    }
                    catch (Exception ex)
                    {

                    }


                    // The value written here under TransactionAmount is the one Validate later
                    // unboxes as a decimal.
                    ControlBindHelper.BindProperty(NumericUpDown,
                        ((ValueDateInputViewModel)attachObject).GetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.TransactionAmount), x => x.Value,
                           setter: (o, s) => ((ValueDateInputViewModel)o).SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.TransactionAmount, s));

                    ControlBindHelper.BindProperty(DpkDate,
                        ((ValueDateInputViewModel)attachObject).GetDisplayedPropertyValue(
                                    Alvevo.Arclight.Base.Core.Models.ParameterNames.LocalisationPropertyNames.ChequeDate), x => x.Date,
                                setter: (o, s) => ((ValueDateInputViewModel)o).SetDisplayedPropertyValue(Alvevo.Arclight.Base.Core.Models.ParameterNames.LocalisationPropertyNames.ChequeDate, s));

                    // Outside the try, so if Cbo_Documents.BindingContext is not a
                    // CreateQuotationPageModel the cast throws out of the AttachObject setter.
                    ControlBindHelper.BindProperty(Cbo_Documents,
                           ((CreateQuotationPageModel)Cbo_Documents.BindingContext).AvailableDocuments,
                                       x => x.ItemsSource);

                    #endregion
                }
            }
        }

        #endregion

        #region Events
        /// <summary>
        /// Set in the constructor to the XAML element Auto_Item.
        /// </summary>
        public CboXCardView AutoItem { get; set; }

        /// <summary>
        /// Raised with EventArgs.Empty by Cbo_Documents_SelectionChanged, so listeners must read
        /// the selection themselves, for example through CurrencySymbol.
        /// </summary>
        public delegate void CurrentdocmentItemChangedHandler(object sender, EventArgs e);
        public event CurrentdocmentItemChangedHandler CurrentdocmentItemChanged;
        #endregion
        /// <summary>
        /// InitializeComponent must run first because it creates the named elements used by the
        /// lines after it.
        /// </summary>
        public MultiPaymentMethods()
        {
            InitializeComponent();
            Cbo_Documents.ItemTemplate = CreateDocumentItemTemplate();
            AutoItem = Auto_Item;
            Cbo_Payment.SelectionChanged += Cbo_Payment_SelectionChanged;
            Cbo_Documents.SelectionChanged += Cbo_Documents_SelectionChanged;
        }

        #region Document item template
        /// <summary>
        /// Each item gets a row with an icon, its currency symbol and its outstanding amount, then
        /// a details label and a value-date label. The last two are visible only when the item's
        /// matching Has flag is true.
        /// </summary>
        private DataTemplate CreateDocumentItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var icon = new Image { WidthRequest = 24, HeightRequest = 24, VerticalOptions = LayoutOptions.Center };
                icon.SetBinding(Image.SourceProperty, nameof(DocumentItemViewModel.SvgIconPath));

                var currencyLabel = new Label { VerticalOptions = LayoutOptions.Center };
                currencyLabel.SetBinding(Label.TextProperty, nameof(DocumentItemViewModel.CurrencySymbol));

                var amountLabel = new Label { VerticalOptions = LayoutOptions.Center };
                amountLabel.SetBinding(Label.TextProperty, nameof(DocumentItemViewModel.OutstandingAmount), stringFormat: "{0:N2}");

                var amountRow = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Children = { icon, currencyLabel, amountLabel }
                };
                // Binding to "." gives the row the item itself as its context, the same object it
                // would inherit.
                amountRow.SetBinding(BindingContextProperty, ".");

                var detailsLabel = new Label();
                detailsLabel.SetBinding(IsVisibleProperty, nameof(DocumentItemViewModel.HasDisplayDocumentDetails));
                detailsLabel.SetBinding(Label.TextProperty, nameof(DocumentItemViewModel.DisplayDocumentDetails));

                var valueDateLabel = new Label();
                valueDateLabel.SetBinding(IsVisibleProperty, nameof(DocumentItemViewModel.HasValueDate));
                // "{0:d}" shows the value date in the current culture's short date pattern.
                valueDateLabel.SetBinding(Label.TextProperty, nameof(DocumentItemViewModel.ValueDate), stringFormat: "{0:d}");

                return new StackLayout
                {
                    Padding = new Thickness(8, 4),
                    Children = { amountRow, detailsLabel, valueDateLabel }
                };
            });
        }
        #endregion

        /// <summary>
        /// Raised once per Validate call, on both pass and failure; HasError carries the outcome.
        /// </summary>
        public event EventHandler<ValidateBindablePropertyEventArgs> ValidateBindableProperty;

        public string PresentationName { get; set; }
        public event EventHandler<Tuple<object, object>> AttachObjectUpdated;

        /// <summary>
        /// Backing store for SelectedValue, with string.Empty as its default.
        /// </summary>
        public BindableProperty SelectedValueProperty { get; } = BindableProperty.Create(nameof(SelectedValue), typeof(string), typeof(SfComboBoxControl), string.Empty);

        public string SelectedValue
        {
            get => (string)GetValue(SelectedValueProperty);
            set => SetValue(SelectedValueProperty, value);
        }
        /// <summary>
        /// Returns an empty string while no document is selected.
        /// </summary>
        public string CurrencySymbol => Cbo_Documents.SelectedItem == null ? string.Empty : ((DocumentItemViewModel)Cbo_Documents.SelectedItem).CurrencySymbol;
        /// <summary>
        /// AttachObject must be a ValueDateInputViewModel whose TransactionAmount is a boxed
        /// decimal, and a DocumentItemViewModel must be selected, or the casts throw. For example,
        /// 500 against an outstanding 400 returns false with HasError true, while 400 against 400
        /// returns true.
        /// </summary>
        public bool Validate()
        {
            var result = true;

            var transactionAmount = (decimal)((ValueDateInputViewModel)AttachObject).GetDisplayedPropertyValue(
                            ParameterNames.LocalisationPropertyNames.TransactionAmount);

            // The limit is read from AvailableDocuments.SelectedItem on the page model, while the
            // prompt below reads Cbo_Documents.SelectedItem.
            result &= transactionAmount <= ((DocumentItemViewModel)((CreateQuotationPageModel)Cbo_Documents.BindingContext).AvailableDocuments.SelectedItem).OutstandingAmount;

            // The prompt is the lowercased localised TransactionAmount label followed by the
            // localised CannotBeGreaterOrEqualTo format string, with the outstanding amount filled
            // into its placeholder.
            OnValidateBindableProperty(new ValidateBindablePropertyEventArgs
            {
                PromptText = @$"{ Util.Translation.Localise(ParameterNames.LocalisationPropertyNames.TransactionAmount).ToLower() }{string.Format(Util.Translation.Localise("CannotBeGreaterOrEqualTo"),((DocumentItemViewModel)Cbo_Documents.SelectedItem).OutstandingAmount)}",
                Prompt = ParameterNames.LocalisationPropertyNames.TransactionAmount,
                HasError = !result
            });

            return result;
        }

        /// <summary>
        /// Does nothing when there are no subscribers.
        /// </summary>
        private void OnValidateBindableProperty(ValidateBindablePropertyEventArgs e) => ValidateBindableProperty?.Invoke(this, e);

        #region Component picker
        /// <summary>
        /// Besides the combo event, the PaymentMethodName binding setter calls this with null
        /// arguments; neither argument is read.
        /// </summary>
        private void Cbo_Payment_SelectionChanged(object sender, Syncfusion.SfComboBox.XForms.SelectionChangedEventArgs e)
        {
            // A null or blank selection returns early and leaves AttachObject unchanged.
            if (string.IsNullOrWhiteSpace(Cbo_Payment.SelectedItem?.ToString()))
            {
                return;
            }

            InputViewModel model = null;

            // Labels are matched by exact string equality with the constants. Any other label
            // leaves model null, and the wrapper below is still built and assigned with
            // PaymentMethods null.
            switch (Cbo_Payment.SelectedItem.ToString())
            {
                case ParameterNames.LocalisationPropertyNames.PaymentMethodCashLabel:
                case ParameterNames.LocalisationPropertyNames.PaymentMethodAlfalahTransferLabel:
                case ParameterNames.LocalisationPropertyNames.PaymentMethodMeezanLabel:
                case ParameterNames.LocalisationPropertyNames.PaymentMethodUBLTransferLabel:
                case ParameterNames.LocalisationPropertyNames.PaymentMethodCreditCardLabel:
                case ParameterNames.LocalisationPropertyNames.PaymentMethodDebitCardLabel:
                case ParameterNames.LocalisationPropertyNames.PaymentMethodPayOrderLabel:
                    {
                        model = new ValueDateInputViewModel();

                        // Each branch stores Cbo_Payment.Name under PaymentMethodName and the
                        // matching enumPAYMENTMETHOD_TYPE value, cast to int, under
                        // PaymentMethodType.
                        if (Cbo_Payment.SelectedItem.ToString() == ParameterNames.LocalisationPropertyNames.PaymentMethodCashLabel)
                        {
                            model.SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.PaymentMethodName, Cbo_Payment.Name);
                            model.SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.PaymentMethodType, (int)enumPAYMENTMETHOD_TYPE.CASH);
                        }
                        else if (Cbo_Payment.SelectedItem.ToString() == ParameterNames.LocalisationPropertyNames.PaymentMethodAlfalahTransferLabel)
                        {
                            model.SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.PaymentMethodName, Cbo_Payment.Name);
                            model.SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.PaymentMethodType, (int)enumPAYMENTMETHOD_TYPE.ALFALAH_TRANSFER);
                        }
                        else if (Cbo_Payment.SelectedItem.ToString() == ParameterNames.LocalisationPropertyNames.PaymentMethodMeezanLabel)
                        {
                            model.SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.PaymentMethodName, Cbo_Payment.Name);
                            model.SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.PaymentMethodType, (int)enumPAYMENTMETHOD_TYPE.MEEZAN);
                        }
                        else if (Cbo_Payment.SelectedItem.ToString() == ParameterNames.LocalisationPropertyNames.PaymentMethodUBLTransferLabel)
                        {
                            model.SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.PaymentMethodName, Cbo_Payment.Name);
                            model.SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.PaymentMethodType, (int)enumPAYMENTMETHOD_TYPE.UBL_TRANSFER);
                        }
                        else if (Cbo_Payment.SelectedItem.ToString() == ParameterNames.LocalisationPropertyNames.PaymentMethodCreditCardLabel)
                        {
                            model.SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.PaymentMethodName, Cbo_Payment.Name);
                            model.SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.PaymentMethodType, (int)enumPAYMENTMETHOD_TYPE.CREDIT_CARD);
                        }
                        else if (Cbo_Payment.SelectedItem.ToString() == ParameterNames.LocalisationPropertyNames.PaymentMethodDebitCardLabel)
                        {
                            model.SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.PaymentMethodName, Cbo_Payment.Name);
                            model.SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.PaymentMethodType, (int)enumPAYMENTMETHOD_TYPE.DEBIT_CARD);
                        }
                        else if (Cbo_Payment.SelectedItem.ToString() == ParameterNames.LocalisationPropertyNames.PaymentMethodPayOrderLabel)
                        {
                            model.SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.PaymentMethodName, Cbo_Payment.Name);
                            model.SetDisplayedPropertyValue(ParameterNames.LocalisationPropertyNames.PaymentMethodType, (int)enumPAYMENTMETHOD_TYPE.PAY_ORDER);
                        }
                    }
                    break;                
            }

            // The built model is wrapped as PaymentMethods inside a fresh ValueDateInputViewModel
            // marked as confirmed.
            var value = new ValueDateInputViewModel() { PaymentMethods = model, IsConfirmed = true,};

            // This goes through the AttachObject setter. It raises AttachObjectUpdated when an
            // object was already attached and binds every control to the new wrapper.
            AttachObject = value;
        }
        private void Cbo_Documents_SelectionChanged(object sender, Syncfusion.SfComboBox.XForms.SelectionChangedEventArgs e)
        {
            // Forwards any document selection change and carries no data about the chosen item.
            CurrentdocmentItemChanged?.Invoke(this, EventArgs.Empty);
        }
        #endregion
    }
}
