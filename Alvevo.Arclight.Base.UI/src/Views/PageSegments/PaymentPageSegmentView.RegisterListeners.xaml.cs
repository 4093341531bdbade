/*
 * Binds a payment item view model's properties to this view's named controls, and sends the two
 * checkboxes' input back into the view model. When ViewModel becomes non-null, a new
 * CompositeDisposable collects every subscription for that model and is placed in a
 * SerialDisposable, so assigning the next model disposes the previous set. Most subscriptions map
 * observed properties to the visibility, text or colour of controls through UIHelper.OnUiThread.
 * Several subscriptions write to the same controls (the document number layout, the remarks frame,
 * the payment method list), so whichever emits last decides their state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Disposables;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using ReactiveUI;
using Syncfusion.SfNumericUpDown.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.UI.Views.Pages;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Arclight.Base.UI.Helpers;
namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PaymentPageSegmentView : BaseSimpleContentView
    {
        /// <summary>
        /// Holds the subscription set for the current view model; assigning its Disposable disposes
        /// whatever set it held before.
        /// </summary>
        readonly SerialDisposable viewModelSubscriptions = new SerialDisposable();
        public PaymentPageSegmentView()
        {
            InitializeComponent();
            // Must follow InitializeComponent, because the subscriptions write to named controls
            // that only exist once the XAML has loaded.
            registerListeners();
        }

        /// <summary>
        /// Subscriptions are made per view model inside one outer subscription, and that outer
        /// subscription lives as long as the view.
        /// </summary>
        void registerListeners()
        {
            // Bindings are attached only once a view model is assigned, and each new view model
            // replaces the subscriptions made for the previous one.
            this.WhenAnyValue(v => v.ViewModel).Where(v => v != null).Subscribe(v =>
          {
              var vmSubscriptions = new CompositeDisposable();
              viewModelSubscriptions.Disposable = vmSubscriptions;
              // Only this checkbox's visibility is marshalled to the UI thread; its checked and
              // enabled states below are set on whatever thread the change arrives on.
              v.WhenAnyValue(v => v.DocumentItemSelectable).Subscribe(v => UIHelper.OnUiThread(() => { ckboxDocItem.IsVisible = v;})).DisposeWith(vmSubscriptions);
              v.WhenAnyValue(v => v.IsSelected).Subscribe(v => ckboxDocItem.IsChecked = v).DisposeWith(vmSubscriptions);
              ckboxDocItem.ReactiveCommand = ReactiveCommand.Create(() =>
              {
                  // A null IsChecked (indeterminate) leaves IsSelected unchanged instead of
                  // clearing it.
                  if (ckboxDocItem.IsChecked != null)
                      v.IsSelected = ckboxDocItem.IsChecked == true;
              }, v.WhenAnyValue(x => x.CanSelect));
              v.WhenAnyValue(v => v.CanSelect).Subscribe(v => ckboxDocItem.IsEnabled = v).DisposeWith(vmSubscriptions);
              // Emits once with the current values and again whenever any of the four properties
              // changes; the handler reads only the new-payment flag and the document number.
              var stream = v.WhenAnyValue(v => v.IsNewPayment, p => p.DocumentNumber, p => p.ExternalDocumentNumber, p => p.IsOverdue,
                  (new_payment, doc_number, external_number, overdue) => (new_payment, doc_number, external_number, overdue));
              stream.Subscribe(v => UIHelper.OnUiThread(() =>
                  {
                      if (v.new_payment)
                      {
                          lblExtraLine1.Text = AppResources.CollectPayment;
                          lblExtraLine1.TextColor = Color.Black;
                          cLoDocNumber.IsVisible = false;
                          lblExtraLine2.IsVisible = false;
                      }
                      else
                      {
                          lblExtraLine1.Text = $"{AppResources.DocumentNumber}: {v.doc_number}";
                          lblExtraLine1.TextColor = Color.DimGray;
                          cLoDocNumber.IsVisible = true;
                          lblExtraLine2.IsVisible = true;
                      }
                  })).DisposeWith(vmSubscriptions);
              
              // Also hides the document number layout for a new payment, and for an existing one
              // fills the second line, which the stream above made visible.
              var overdue_stream = v.WhenAnyValue(v => v.ExternalDocumentNumber,
                  v => v.IsNewPayment);
              overdue_stream.Subscribe(v => UIHelper.OnUiThread(() =>
              {
                  if (!v.Item2)
                  {
                      lblExtraLine2.Text = $"{AppResources.ExternalDocumentNumberTitle}: {v.Item1}";
                      lblExtraLine2.TextColor = Color.DimGray;
                  }
                  else
                  {
                      lblExtraLine2.IsVisible = false;
                      cLoDocNumber.IsVisible = false;
                  }
              })).DisposeWith(vmSubscriptions);
              var overdue_2_stream = v.WhenAnyValue(v => v.IsOverdue);
              overdue_2_stream.Subscribe(v => UIHelper.OnUiThread(() =>
              {
                  if(v)
                  frmStatus.Background = Color.Firebrick;
                  else
                  frmStatus.Background = Colors.COLOR_PRIMARY;
              })).DisposeWith(vmSubscriptions);

              // The Order.AgentCode chain is followed through Order, so replacing Order re-emits
              // as well. Example: visible, method set, blank code shows the redeem button and
              // empties the list; a non-blank code hides the button and shows the list only for a
              // new payment.
              var agent_code_visible_stream = v.WhenAnyValue(v => v.IsAgentCodeVisible,
                  v => v.Order.AgentCode, 
                  v => v.PaymentMethod);
              agent_code_visible_stream.Subscribe(v => UIHelper.OnUiThread(() =>
              {
                  if(v.Item1)
                  {
                      entAgentCode.Text = v.Item2;
                      if(v.Item3 != null)
                      {
                          lblAgentCode.Text = string.Format(AppResources.AgentCodeForRedemption, v.Item3.Name);
                          if(string.IsNullOrWhiteSpace(v.Item2))
                          {
                          if(!btnRedeemAgentCode.IsVisible)
                          btnRedeemAgentCode.IsVisible = true;
                          sfListView.ItemsSource = null;
                          }
                          else
                          {
                              if (btnRedeemAgentCode.IsVisible)
                                  btnRedeemAgentCode.IsVisible = false;
                              // Reads the view's current ViewModel rather than the captured model,
                              // so both must agree for the list to appear.
                              if(ViewModel != null && ViewModel.IsNewPayment)
                              {
                                  if (!sfListView.IsVisible)
                                      sfListView.IsVisible = true;
                              }
                          }
                      }
                      else
                      {
                          if (btnRedeemAgentCode.IsVisible)
                              btnRedeemAgentCode.IsVisible = false;
                          if(sfListView.IsVisible)
                          sfListView.IsVisible = false;
                          lblAgentCode.Text = AppResources.AgentCodeForRedemptionNoPaymentMethod;
                      }
                  }
                  else
                  {
                      if (sfListView.IsVisible)
                          sfListView.IsVisible = false;
                      if (btnRedeemAgentCode.IsVisible)
                          btnRedeemAgentCode.IsVisible = false;
                  }
              })).DisposeWith(vmSubscriptions);

              // Attached to the Order present at binding time; if Order is null then, none of this
              // chain runs. Inside the handler, v is the view model, not the filtered value.
              v.Order?.WhenAnyValue(vv => vv.AgentCodeValidity)
              .Where(v => v != null && v == true).Subscribe(async valid =>
              {
                  await UIHelper.ShowLoaderIndicatorAsync($"{UIHelper.GetCurrentOrRootPage()}", AppResources.PleaseWait);
                  UIHelper.OnUiThread(() =>
                  {
                      sfListView.ItemsSource = v.OrderPaymentMethods;
                      CollectionHelper.Clear(v.Order.PaymentGateways);
                      // Rebuilds the order's gateways from exactly the items just given to the
                      // list, after clearing them.
                      foreach(var pm in ((System.Collections.IEnumerable)sfListView.ItemsSource).Cast<Alvevo.Arclight.Base.Core.Models.Alvevo.Payment.IPaymentMethod>())
                      v.Order.PaymentGateways.Add(pm);
                      frmPaymentMethodRemarks.IsVisible = false;
                  });
                  // Runs after the UI-thread callback has been handed off, so the loader can close
                  // before the list update has been applied.
                  await UIHelper.HideLoaderIndicatorAsync();
              }).DisposeWith(vmSubscriptions);

              v.WhenAnyValue(v => v.ExternalDocumentItemAvailable).Subscribe(v => UIHelper.OnUiThread(() => cLoExternalDocumentNumber.IsVisible = v)).DisposeWith(vmSubscriptions);

              v.WhenAnyValue(v => v.ExternalDocumentNumber).Subscribe(v => UIHelper.OnUiThread(() => {
                  // An empty or null number keeps the label's previous text.
                  if (!string.IsNullOrEmpty(v))
                      lblExternalDocumentNumber.Text = v;
              })).DisposeWith(vmSubscriptions);
              // Methods that carry an agent code are filtered out, so the label keeps its last
              // text for them. Example: an existing payment whose method has no agent code shows
              // that method's name; a new payment shows the select prompt.
              v.WhenAnyValue(v => v.IsNewPayment, v => v.PaymentMethod).Where(v =>v.Item2 == null || (v.Item2 != null && string.IsNullOrWhiteSpace(v.Item2.AgentCode)))
                  .Subscribe(v => UIHelper.OnUiThread(() => lblPaymentMethod.Text = v.Item1 == true ? AppResources.SelectPaymentMethod : v.Item2?.Name)).DisposeWith(vmSubscriptions);

              // The payment mode layout is shown only while the payment is new and a method is
              // available.
              v.WhenAnyValue(v => v.IsNewPayment, v => v.PaymentMethodAvailable).Subscribe(v => UIHelper.OnUiThread(() => cLoPaymentMode.IsVisible = v.Item1 && v.Item2)).DisposeWith(vmSubscriptions);

              v.WhenAnyValue(v => v.ExpandedViewData).Subscribe(v => UIHelper.OnUiThread(() => SetExpandedState(v))).DisposeWith(vmSubscriptions);
              // The remarks frame is shown only for a new payment whose agent code is not
              // validated (null or false) and that has a method; once validity turns true it is
              // hidden here as well as in the handler above.
              var sel_agent_code_visible_obs = v.WhenAnyValue(k => k.IsNewPayment, 
                  k => k.PaymentMethod, k => k.Order.AgentCodeValidity);
              sel_agent_code_visible_obs.Subscribe(v =>
                  UIHelper.OnUiThread(() => {
                      if(v.Item1 == true && v.Item3 != true)
                      {
                          frmPaymentMethodRemarks.IsVisible
                          = v.Item2 != null;
                      }
                      else
                      {
                          frmPaymentMethodRemarks.IsVisible
                          = false; }
                  })).DisposeWith(vmSubscriptions);

              // Also runs once at binding, so the remarks stack starts empty for each view model.
              v.WhenAnyValue(v => v.SelectedPaymentMethod).Subscribe(v => UIHelper.OnUiThread(() => remarksStack.Children.Clear())).DisposeWith(vmSubscriptions);

              // Each true value adds another set of subscriptions to the same composite and
              // replaces the checkbox command; all of them are disposed only when the view model
              // changes.
              v.WhenAnyValue(v => v.ExternalDocumentItemAvailable).Where(v => v).Subscribe(available =>
              {
                  // Unlike the earlier label subscription, this one also writes empty values.
                  v.WhenAnyValue(v => v.ExternalDocumentNumber).Subscribe(v => UIHelper.OnUiThread(() => lblExternalDocumentNumber.Text = v)).DisposeWith(vmSubscriptions);
                  ckboxExternalDocumentItem.ReactiveCommand = ReactiveCommand.Create(() => {
                      // Here a null IsChecked counts as false and is written through.
                      v.ExternalDocumentItemSelected = ckboxExternalDocumentItem.IsChecked == true;
                  }, v.WhenAnyValue(v => v.CanSelect));
                  v.WhenAnyValue(v => v.ExternalDocumentItemSelected).Subscribe(v => ckboxExternalDocumentItem.IsChecked = v).DisposeWith(vmSubscriptions);
                  // Sets the status colour once from the current overdue flag, directly and not
                  // through OnUiThread; later changes come from the IsOverdue subscription.
                  frmStatus.Background = v.IsOverdue ? Color.Firebrick : Colors.COLOR_PRIMARY;
                  v.WhenAnyValue(v => v.CanSelect).Subscribe(v => ckboxExternalDocumentItem.IsEnabled = v).DisposeWith(vmSubscriptions);
              }).DisposeWith(vmSubscriptions);
          });
        }
    }
}
