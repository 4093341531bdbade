/*
 * Builds in code the data template for one branch row. Each row is an expander whose header shows
 * the bound branch name, a stock label and an expand icon, and whose body lists the branch's
 * batches. Styles and the batch item template are looked up by key through a resolver that walks
 * this view, then its ancestors, then the application resources.
 */
namespace Alvevo.Arclight.Base.UI.Views {
    using Xamarin.Forms;
    using Xamarin.CommunityToolkit.UI.Views;

    public partial class BatchInventoryExpanderView : Grid {
        private DataTemplate CreateBranchExpanderTemplate() {
            // The lambda runs each time a row is created, so resource lookups start from this
            // view's place in the tree at that moment.
            return new DataTemplate(() => {
                var titleLabel = new Label {
                    Style = (Style)FindStaticResource("itemTitleStyle")
                };
                titleLabel.SetBinding(Label.TextProperty, "BranchName");

                var stockLabel = new Label {
                    Style = (Style)FindStaticResource("stockLabelStyle")
                };

                var expandIconLabel = new Label();
                // The icon shows only when the branch has batches. A trigger swaps its glyph while
                // the enclosing Expander is expanded, found by ancestor search because that
                // Expander is built later in this lambda.
                expandIconLabel.SetBinding(VisualElement.IsVisibleProperty, "HasBatches");
                expandIconLabel.Style = (Style)FindStaticResource("IconFontArclight");
                expandIconLabel.Text = "\uE869";
                expandIconLabel.VerticalOptions = LayoutOptions.Start;
                expandIconLabel.Triggers.Add(new DataTrigger(typeof(Label)) {
                    Binding = new Binding("IsExpanded", source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(Expander))),
                    Value = "True",
                    Setters = {
                        new Setter {
                            Property = Label.TextProperty,
                            Value = "\uE868"
                        }
                    }
                });

                var header = new Frame {
                    Style = (Style)FindStaticResource("frameStyle"),
                    Content = new StackLayout {
                        Orientation = StackOrientation.Vertical,
                        Children = {
                            titleLabel,
                            stockLabel,
                            expandIconLabel
                        }
                    }
                };

                var batchesLayout = new StackLayout();
                Grid.SetColumn(batchesLayout, 1);
                BindableLayout.SetItemTemplate(batchesLayout, (DataTemplate)FindStaticResource("subItemTemplate"));
                // Each item in the bound Batches collection becomes one child built from the
                // sub-item template.
                batchesLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Batches");
                batchesLayout.Spacing = 0;

                return new Expander {
                    Header = header,
                    Content = batchesLayout
                };
            });
        }

        /// <summary>
        /// Checks nearest first, so a key in a closer dictionary shadows the same key further up;
        /// returns null when no level has it.
        /// </summary>
        private object FindStaticResource(string key) {
            for (Element element = this; element != null; element = element.Parent) {
                if (element is VisualElement visualElement
                    && visualElement.Resources != null
                    && visualElement.Resources.TryGetValue(key, out var value)) {
                    return value;
                }
            }
            if (Application.Current?.Resources != null
                && Application.Current.Resources.TryGetValue(key, out var appValue)) {
                return appValue;
            }
            return null;
        }
    }
}
