/*
 * Builds, in code, the visual tree for one loan row in a list: a checkbox next to a block with the
 * document number, an overdue marker, the due date and the outstanding amount, followed by a
 * separator. LoadDataTemplate creates the controls and binds them to a loan item view model. It
 * gets styles, colors and converters through FindStaticResource, which searches the elements in
 * parentValues before the application's resources. parentValues therefore has to be set before the
 * first LoadDataTemplate call for local resources to take effect.
 */
namespace Alvevo.Arclight.Base.UI.Views.PageSegments
{
    public partial class MangoCreditPageSegmentView : Xamarin.Forms.ContentView
    {
        private sealed partial class LoanTemplateLoader
        {
            /// <summary>
            /// Elements whose Resources are searched in array order, so an earlier entry's resource
            /// shadows a later one with the same key; null skips straight to the application
            /// resources.
            /// </summary>
            internal object[] parentValues;
            /// <summary>
            /// Each call creates a new set of controls, so every row gets its own instances. The
            /// bindings have no Source and resolve against the BindingContext that the row
            /// inherits, which is expected to be a MangoCreditLoanItemViewModel.
            /// </summary>
            internal object LoadDataTemplate()
            {
                // Column 0 of the grid below has Auto width, so the checkbox takes only the space
                // it needs.
                var checkbox = new Syncfusion.XForms.Buttons.SfCheckBox();
                Xamarin.Forms.Grid.SetColumn(checkbox, 0);
                checkbox.SetBinding(Syncfusion.XForms.Buttons.ToggleButton.IsCheckedProperty, new Xamarin.Forms.Binding(nameof(Alvevo.Arclight.Base.Core.ItemViewModels.MangoCreditLoanItemViewModel.IsSelected)));

                var documentNumber = new Xamarin.Forms.Label()
                {
                    Style = (Xamarin.Forms.Style)FindStaticResource("LabelMain"),
                };
                documentNumber.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding(nameof(Alvevo.Arclight.Base.Core.ItemViewModels.MangoCreditLoanItemViewModel.DocumentNumber)));
                // This IsOverdue binding, with DangerColorConverter and the DarkGray resource as
                // parameter, is repeated on the due date, amount and icon so that all four change
                // color together when IsOverdue changes.
                documentNumber.SetBinding(Xamarin.Forms.Label.TextColorProperty, new Xamarin.Forms.Binding(nameof(Alvevo.Arclight.Base.Core.ItemViewModels.MangoCreditLoanItemViewModel.IsOverdue), mode: Xamarin.Forms.BindingMode.Default, converter: (Xamarin.Forms.IValueConverter)FindStaticResource("DangerColorConverter"), converterParameter: FindStaticResource("DarkGray")));

                // Its fixed TextColor comes from DangerColor and is not bound, unlike the other
                // labels in the row.
                var overdue = new Xamarin.Forms.Label()
                {
                    Margin = new Xamarin.Forms.Thickness(5, 0, 0, 0),
                    Style = (Xamarin.Forms.Style)FindStaticResource("LabelSecondaryBold"),
                    TextColor = (Xamarin.Forms.Color)FindStaticResource("DangerColor"),
                    FormattedText = new Xamarin.Forms.FormattedString
                    {
                        Spans =
                        {
                            new Xamarin.Forms.Span
                            {
                                // The translated word is resolved once, through
                                // ProvideValue(null), when the row is built. It is stored as a
                                // plain string, so it is not re-evaluated later.
                                Text = "("
                            },
                            new Xamarin.Forms.Span
                            {
                                Text = (string)new Alvevo.Arclight.Base.UI.Resources.TranslateExtension { Text = "Overdue" }.ProvideValue(null),
                            },
                            new Xamarin.Forms.Span
                            {
                                Text = ")"
                            }
                        }
                    }
                };
                // The marker is shown only while IsOverdue is true; otherwise the document number
                // stands alone in its row.
                overdue.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, new Xamarin.Forms.Binding(nameof(Alvevo.Arclight.Base.Core.ItemViewModels.MangoCreditLoanItemViewModel.IsOverdue)));

                // The date is a separate span so that it alone can be bound and formatted by
                // DateConverter, while the preceding span keeps its literal text.
                var dueDateSpan = new Xamarin.Forms.Span();
                dueDateSpan.SetBinding(Xamarin.Forms.Span.TextProperty, new Xamarin.Forms.Binding(nameof(Alvevo.Arclight.Base.Core.ItemViewModels.MangoCreditLoanItemViewModel.DueDate), converter: (Xamarin.Forms.IValueConverter)FindStaticResource("DateConverter")));
                var loanDuedate = new Xamarin.Forms.Label()
                {
                    Style = (Xamarin.Forms.Style)FindStaticResource("LabelSecondary"),
                    FormattedText = new Xamarin.Forms.FormattedString
                    {
                        Spans =
                        {
                            new Xamarin.Forms.Span
                            {
                                Text = "Due: "
                            },
                            dueDateSpan
                        }
                    }
                };
                loanDuedate.SetBinding(Xamarin.Forms.Label.TextColorProperty, new Xamarin.Forms.Binding(nameof(Alvevo.Arclight.Base.Core.ItemViewModels.MangoCreditLoanItemViewModel.IsOverdue), mode: Xamarin.Forms.BindingMode.Default, converter: (Xamarin.Forms.IValueConverter)FindStaticResource("DangerColorConverter"), converterParameter: FindStaticResource("DarkGray")));

                var loanAmount = new Xamarin.Forms.Label()
                {
                    Style = (Xamarin.Forms.Style)FindStaticResource("LabelSecondaryBold"),
                    VerticalOptions = Xamarin.Forms.LayoutOptions.Center,
                };
                loanAmount.SetValue(MvvmCross.Forms.Bindings.Bi.ndProperty, "Text Currency(OutstandingAmount, CurrencySymbol)");
                // Only the color uses a Xamarin Forms binding here; the text comes from the
                // description string set on the line above.
                loanAmount.SetBinding(Xamarin.Forms.Label.TextColorProperty, new Xamarin.Forms.Binding(nameof(Alvevo.Arclight.Base.Core.ItemViewModels.MangoCreditLoanItemViewModel.IsOverdue), mode: Xamarin.Forms.BindingMode.Default, converter: (Xamarin.Forms.IValueConverter)FindStaticResource("DangerColorConverter"), converterParameter: FindStaticResource("DarkGray")));

                var loanAmountIcon = new Xamarin.Forms.Label()
                {
                    Style = (Xamarin.Forms.Style)FindStaticResource("IconFontArclight"),
                    Text = "\uE85C",
                    VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                };
                loanAmountIcon.SetBinding(Xamarin.Forms.Label.TextColorProperty, new Xamarin.Forms.Binding(nameof(Alvevo.Arclight.Base.Core.ItemViewModels.MangoCreditLoanItemViewModel.IsOverdue), mode: Xamarin.Forms.BindingMode.Default, converter: (Xamarin.Forms.IValueConverter)FindStaticResource("DangerColorConverter"), converterParameter: FindStaticResource("DarkGray")));

                // Two rows: document number plus overdue marker, then the due date on the left
                // with the amount and icon pushed right by EndAndExpand.
                var details = new Xamarin.Forms.StackLayout
                {
                    HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                    Orientation = Xamarin.Forms.StackOrientation.Vertical,
                    Children =
                    {
                        new Xamarin.Forms.StackLayout
                        {
                            Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                            Spacing = 0,
                            Children =
                            {
                                documentNumber,
                                overdue
                            }
                        },
                        new Xamarin.Forms.StackLayout
                        {
                            HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                            Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                            Spacing = 0,
                            Children =
                            {
                                loanDuedate,
                                new Xamarin.Forms.StackLayout
                                {
                                    HorizontalOptions = Xamarin.Forms.LayoutOptions.EndAndExpand,
                                    Orientation = Xamarin.Forms.StackOrientation.Horizontal,
                                    Spacing = 0,
                                    Children =
                                    {
                                        loanAmount,
                                        loanAmountIcon
                                    }
                                }
                            }
                        }
                    }
                };
                // Column 1 is the Star column, so the details fill all width left over after the
                // checkbox.
                Xamarin.Forms.Grid.SetColumn(details, 1);

                // The vertical margin of 6 gives space above and below the separator line between
                // rows.
                var separator = new Xamarin.Forms.BoxView
                {
                    Margin = new Xamarin.Forms.Thickness(0, 6),
                    Style = (Xamarin.Forms.Style)FindStaticResource("Separator")
                };

                // The horizontal margin of 16 applies to the whole row, separator included, so the
                // line is inset like the content.
                return new Xamarin.Forms.StackLayout
                {
                    Margin = new Xamarin.Forms.Thickness(16, 0),
                    Orientation = Xamarin.Forms.StackOrientation.Vertical,
                    Spacing = 0,
                    Children =
                    {
                        new Xamarin.Forms.Grid
                        {
                            ColumnDefinitions = { new Xamarin.Forms.ColumnDefinition { Width = Xamarin.Forms.GridLength.Auto }, new Xamarin.Forms.ColumnDefinition { Width = Xamarin.Forms.GridLength.Star } },
                            HorizontalOptions = Xamarin.Forms.LayoutOptions.FillAndExpand,
                            Children =
                            {
                                checkbox,
                                details
                            }
                        },
                        separator
                    }
                };
            }

            /// <summary>
            /// Example: with parentValues holding a page whose Resources define "LabelMain", that
            /// style is returned; for "DateConverter", if no listed VisualElement has it,
            /// Application.Current.Resources is used. Entries that are not VisualElements, or have
            /// null Resources, are skipped. Callers cast the result, so a value of the wrong type
            /// fails at the cast.
            /// </summary>
            private object FindStaticResource(string key)
            {
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is Xamarin.Forms.VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
                        {
                            return value;
                        }
                    }
                }
                // The ResourceDictionary indexer throws if the key is absent here too, so every
                // key used above must exist in a parent or in the application resources.
                return Xamarin.Forms.Application.Current.Resources[key];
            }
        }
    }
}
