/*
 * Adapts a document transfer row's layout and behaviour to its line item whenever a non-null
 * BindingContext arrives. Each new context resets the tap gesture on the body grid, then
 * subscribes to the binding contexts of several child elements. Those subscriptions adjust image
 * padding, text sizes and spacing, the status label's background and which price labels show. All
 * inner subscriptions for one context are grouped and held in a SerialDisposable, so the set made
 * for the previous context is disposed when the next one is assigned.
 */
using Alvevo.Arclight.Base.Core.ItemViewModels;
using ReactiveUI;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reactive.Linq;
using System.Reactive.Disposables;

namespace Alvevo.Arclight.Base.UI.Views
{
    public partial class DocumentTransferItemView : ContentView
    {
        public DocumentTransferItemView()
        {
            // Runs before any subscription so that bodyGrid, lineView, pickLabel and the other
            // named elements already exist when the lambdas reach them.
            InitializeComponent();

            // Holds only one subscription group at a time; assigning a new group disposes the
            // earlier one, so handlers from an old context stop updating this view.
            var innerSubscriptions = new SerialDisposable();

            // WhereNotNull skips null contexts, so clearing the BindingContext keeps the last
            // layout and the last set of inner subscriptions in place.
            this.WhenAnyValue(x => x.BindingContext)
                .WhereNotNull()
                .Subscribe(e =>
                {
                    var viewModel = e as LineItemViewModel; // Use a local typed variable
                    // Clearing first leaves at most one tap recognizer after repeated context
                    // changes, and none when SelectItemCommand is null.
                    this.bodyGrid.GestureRecognizers.Clear();                  
                    if (viewModel.SelectItemCommand != null)
                    this.bodyGrid.GestureRecognizers.Add(new TapGestureRecognizer()
                    {
                        Command = viewModel.SelectItemCommand,
                    });
                    // WhenAnyValue emits the current value on subscribe, so padding is set at
                    // once. With IsImageVisible false and ImageUrl null the padding is 10 left and
                    // right; otherwise it is 10 on top only. A context that is not a
                    // LineItemViewModel also takes the top-only case.
                    var bodyGridSubscription = this.WhenAnyValue(x => x.bodyGrid.BindingContext)
                    .Subscribe(e =>
                    {
                        var lineItem = bodyGrid.BindingContext as LineItemViewModel;
                        if (lineItem?.IsImageVisible == false && lineItem?.ImageUrl == null)
                        {
                            this.imageGrid.Padding = new Thickness(10, 0);
                        }
                        else
                        {
                            this.imageGrid.Padding = new Thickness(0, 10, 0, 0);
                        }
                    });

                    // Picks one of three text styles. Status hidden with label "Pick" gives
                    // spacing 3, sizes 17/16, width 135 and a right margin of 35. Status visible
                    // with TransferredFromVisible gives sizes 13/12. Every other case, including a
                    // null binding, gives sizes 19/15 and width 83.
                    var lineViewSubscription = this.WhenAnyValue(x => x.lineView.BindingContext)
                    .Subscribe(e =>
                    {
                        var binding = e as LineItemViewModel;
                        if (binding?.IsStatusLabelVisible == false)
                        {

                            if (binding?.IsStatusLabelVisible == false && binding?.LineItemStatusLabel == "Pick")
                            {
                                this.lineHorizontalLayout.Spacing = 3;
                                this.Detail.FontSize = 17;
                                this.Price.FontSize = 16;
                                this.Detail.Margin = new Thickness(0, 0, 35, 0);
                                this.Detail.WidthRequest = 135;
                                this.Detail.VerticalTextAlignment = TextAlignment.Center;
                            }

                            else
                            {
                                this.lineHorizontalLayout.Spacing = 10;
                                this.Detail.FontSize = 19;
                                this.Price.FontSize = 15;
                                this.Detail.Margin = new Thickness(0, 0, 0, 0);
                                this.Detail.WidthRequest = 83;
                                this.Detail.VerticalTextAlignment = TextAlignment.Center;
                            }
                        }
                        else
                        {
                            if (binding?.TransferredFromVisible == true)
                            {
                                this.lineHorizontalLayout.Spacing = 10;
                                this.Detail.FontSize = 13;
                                this.Price.FontSize = 12;
                                this.Detail.Margin = new Thickness(0, 0, 0, 0);
                                this.Detail.WidthRequest = 83;
                                this.Detail.VerticalTextAlignment = TextAlignment.Center;
                            }
                            else
                            {
                                this.lineHorizontalLayout.Spacing = 10;
                                this.Detail.FontSize = 19;
                                this.Price.FontSize = 15;
                                this.Detail.Margin = new Thickness(0, 0, 0, 0);
                                this.Detail.WidthRequest = 83;
                                this.Detail.VerticalTextAlignment = TextAlignment.Center;
                            }
                        }

                    });

                    // Only the four listed statuses set a colour; any other value, or a
                    // non-LineItemViewModel context, leaves the previous background unchanged.
                    var pickLabelSubscription = this.WhenAnyValue(x => x.pickLabel.BindingContext)
                      .WhereNotNull()
                      .Subscribe(e =>
                      {
                          var binding = e as LineItemViewModel;
                          switch (binding?.LineItemStatusLabel)
                          {
                              case "Draft":
                                  this.pickLabel.BackgroundColor = Color.FromHex("#50FFAEAE");
                                  break;
                              case "Confirmed":
                                  this.pickLabel.BackgroundColor = Color.FromHex("#50A2FF85");
                                  break;
                              case "Active":
                                  this.pickLabel.BackgroundColor = Color.FromHex("#50D1D1D1");
                                  break;
                              case "Pick":
                                  this.pickLabel.BackgroundColor = Color.FromHex("#50D398FF");
                                  break;
                          }
                      });


                    var linePriceGridSubscription = this.WhenAnyValue(x => x.linePriceGrid.BindingContext)
                      .WhereNotNull()
                      .Subscribe(e =>
                      {
                          // A failed cast gives null, which hides PriceInclusiveOfTax below while
                          // Price still shows.
                          var binding = e as LineItemViewModel;

                          // Always make sure the Price is visible
                          this.Price.IsVisible = true;

                          // Make PriceInclusiveOfTax visible when showPriceInclusiveOfTax is true
                          this.PriceInclusiveOfTax.IsVisible = binding?.ShouldDisplayPriceInclusiveOfTax == true;
                      });

                    // One CompositeDisposable lets a single assignment to the SerialDisposable
                    // dispose all four subscriptions belonging to the previous context.
                    innerSubscriptions.Disposable = new CompositeDisposable(bodyGridSubscription, lineViewSubscription, pickLabelSubscription, linePriceGridSubscription);
                });



        }

    }
}
