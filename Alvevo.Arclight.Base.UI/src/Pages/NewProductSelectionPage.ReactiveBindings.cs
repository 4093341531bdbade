/*
 * Drives a product-option picker page: while it is active, it runs the view model's selection,
 * add-option and navigation commands whenever each is set, and groups the Syncfusion list by
 * attribute name. Each result of the selection command starts a new pair of inner subscriptions
 * that add the AttributeName group descriptor once options exist or grouping is switched on.
 * Turning grouping on also wires OnSelectionChanged to the list. That handler routes the first
 * newly selected item on the main thread to stone navigation, a length check, a special page, or
 * storing the option and closing the page, based on the view model's metal and stone flags.
 */
using System;
using System.Linq;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Alvevo.Arclight.Base.Core.Helpers;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using Alvevo.Arclight.Base.Core.ViewModels;
using Alvevo.Arclight.Base.UI.Extensions;
using MvvmCross.Forms.Presenters.Attributes;
using ReactiveUI;
using Syncfusion.DataSource;
using Syncfusion.ListView.XForms;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Alvevo.Arclight.Base.UI.Pages
{
	[MvxContentPagePresentation(WrapInNavigationPage = true)]
    public partial class NewProductSelectionPage : BaseContentPage<NewProductSelectionViewModel>
    {
        public NewProductSelectionPage()
        {
            // Through SelectMany, Select and Switch, each new result of the selection command
            // disposes the previous inner subscriptions before starting new ones; the inner
            // observable never emits and only keeps those subscriptions alive.
            this.WhenActivated(() => new [] {
                this.WhenAnyValue(x => x.ViewModel.SelectedAttributeOptionChangedCommand).Where(x => x != null)
                    .Where(_ => RxApp.MainThreadScheduler != null)
                    .SelectMany(x => x.Execute())
                    .Select(
                        x => Observable.Create<bool>(observer => new CompositeDisposable(new[]
                        {
                            this.WhenAnyValue(v => v.ViewModel.AttributeOptions)
                                .Select(o => o.ToArray())
                                .Where(o => o.Any())
                                .Where(_ => !listView.DataSource.GroupDescriptors.Any(g => g.PropertyName == "AttributeName"))
                                .Subscribe(i => listView.DataSource.GroupDescriptors.Add(
                                    new GroupDescriptor
                                    {
                                        PropertyName = "AttributeName",
                                        KeySelector = obj =>
                                        {
                                            // Only items whose runtime type is exactly
                                            // AttributeOptionItemViewModel are keyed by
                                            // AttributeName; a derived type or any other item gets
                                            // a null key, because GetType is compared rather than
                                            // using is.
                                            if (obj.GetType() == typeof(AttributeOptionItemViewModel))
                                            {
                                                var attribute = (obj as AttributeOptionItemViewModel);
                                                return attribute.AttributeName;
                                            }
                                            return null;
                                        }
                                    })),
                            this.WhenAnyValue(v => v.ViewModel.Grouped)
                                .Where(d => d)
                                .Subscribe(d =>
                                {
                                    // Both this subscription and the AttributeOptions one can add
                                    // the descriptor, so each checks for an existing AttributeName
                                    // descriptor first; whichever runs first adds it and the other
                                    // skips.
                                    if (!listView.DataSource.GroupDescriptors.Any(g => g.PropertyName == "AttributeName"))
                                    listView.DataSource.GroupDescriptors.Add(
                                        new GroupDescriptor
                                        {
                                            PropertyName = "AttributeName",
                                            KeySelector = obj =>
                                            {
                                                if (obj.GetType() == typeof(AttributeOptionItemViewModel))
                                                {
                                                    var attribute = (obj as AttributeOptionItemViewModel);
                                                    return attribute.AttributeName;
                                                }
                                                return null;
                                            }
                                        });
                                    // The handler is attached only once grouping is on, so
                                    // selections are not acted on before the list is grouped. The
                                    // handler is detached first so it is never attached twice.
                                    listView.SelectionChanged -= OnSelectionChanged;
                                    listView.SelectionChanged += OnSelectionChanged;
                                })
                        })))
                    .Switch()
                    .Subscribe(),
                this.WhenAnyValue(x => x.ViewModel.AddOptionCommand).Where(x => x != null)
                    .SelectMany(x => x.Execute())
                .Subscribe(),
                this.WhenAnyValue(x => x.ViewModel.NavigationCommand).Where(x => x != null)
                    .SelectMany(x => x.Execute())
                    .Subscribe()
            }.CollectDisposables());
        }

		/// <summary>
		/// The selected item is typed dynamic, so its members and conversions are resolved at run
		/// time.
		/// </summary>
		private void OnSelectionChanged(object sender, ItemSelectionChangedEventArgs e)
        {
            // FirstOrDefault gives null when the change only removed items, and then nothing is
            // scheduled; with several added items, only the first is used.
            dynamic optionSelected = e.AddedItems.FirstOrDefault();
            if(optionSelected != null)
            {
				// Routing runs later on the main thread scheduler, so the event handler returns
				// before any command executes.
				RxApp.MainThreadScheduler.ScheduleAsync(async (p, ct) =>
				{
					// HasMetal is checked before HasStone, so when both are true the metal branch
					// is taken.
					if (ViewModel.HasMetal)
                    {
                        if (optionSelected is RingSizeItemViewModel)
                        {
                            // Assigning the dynamic item to a typed local converts it at run time,
                            // so NavigateStonePage receives a statically typed argument.
                            RingSizeItemViewModel optionVM = optionSelected;
                            ViewModel.NavigateStonePage.Execute(optionVM).Subscribe();
                        }
                        else
                        {
                            // Any item that is not a RingSizeItemViewModel must convert to
                            // AttributeOptionItemViewModel here, or the runtime conversion throws.
                            AttributeOptionItemViewModel optionVM = optionSelected;
                            ViewModel.NavigateStonePage.Execute(optionVM).Subscribe();
                        }
						
					}
					else if (ViewModel.HasStone)
					{
						// Stone items try CheckLength, then GoToSpecial, then direct navigation
						// when AttributeOptionId is set; if none apply, the selection does
						// nothing.
						if(ViewModel.CheckLength.CanExecute(optionSelected))
						{
							// CheckLength is awaited, while the other commands in this handler are
							// started with Subscribe and not waited for.
							await ViewModel.CheckLength.Execute(optionSelected);
						}
						else if(ViewModel.GoToSpecial.CanExecute(optionSelected))
						{
							ViewModel.GoToSpecial.Execute(optionSelected).Subscribe();
						}
						else if(optionSelected.AttributeOptionId != null)
						{
							AttributeOptionItemViewModel optionVM = optionSelected;
							ViewModel.NavigateStonePage.Execute(optionVM).Subscribe();
						}
					}
					else if (ViewModel.GoToSpecial.CanExecute(optionSelected))
					{
						ViewModel.GoToSpecial.Execute(optionSelected).Subscribe();
					}
					else
					{
						// Awaiting SetOption means the page closes only after the command
						// finishes; if it throws, Close is not reached.
						await ViewModel.SetOption.Execute(optionSelected);
                        ViewModel.NavigationService.Close(ViewModel);
					}
            });
            }
        }
	}
}
