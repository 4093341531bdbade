/*
 * Builds the view for each group header on the schedule page, in code. It is a two-column grid:
 * the first column holds a dotted line and an indicator label, and the second holds a date label.
 * The date label takes its text and color from the grid's BindingContext.Key. The indicator
 * watches the date label's color and copies the highlight. FindResource supplies the styles,
 * colors and converter, preferring parent resources over application resources.
 */
using Alvevo.Arclight.Base.Core.ViewModels;
using MvvmCross.Forms.Presenters.Attributes;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Xamarin.Forms;
using Xamarin.Forms.Shapes;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class SchedulePage : BaseContentPage<ScheduleViewModel>
    {
        private sealed partial class GroupHeaderTemplate
        {
            internal object LoadDataTemplate()
            {
                // The Auto column fits the line and indicator, and the Star column gives the date
                // label all remaining width.
                var stack = new Grid
                {
                    StyleId = "Stack",
                    Padding = new Thickness(16, 0),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowSpacing = 0
                };

                var dottedLine = new Line
                {
                    Style = FindResource<Style>("DottedLine")
                };
                stack.Children.Add(dottedLine);

                var dateLabel = new Label
                {
                    StyleId = "DateLabel"
                };

                var indicator = new Label
                {
                    BackgroundColor = FindResource<Color>("GreyBaseBackground"),
                    Style = FindResource<Style>("Indicator"),
                    TextColor = FindResource<Color>("LightGray")
                };

                // The trigger binds to the date label's TextColor rather than to the data. The
                // indicator therefore turns ArcLightBlue exactly when the converter gives the date
                // label that same value. If the resource is not found, Value is null.
                var highlightTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding("TextColor", source: dateLabel),
                    Value = FindResource<object>("ArcLightBlue")
                };
                highlightTrigger.Setters.Add(new Setter
                {
                    Property = Label.TextColorProperty,
                    Value = FindResource<object>("ArcLightBlue")
                });
                indicator.Triggers.Add(highlightTrigger);
                stack.Children.Add(indicator);

                // Children added without Grid.SetColumn stay in column 0, so the dotted line and
                // indicator share that cell.
                Grid.SetColumn(dateLabel, 1);
                dateLabel.Padding = new Thickness(0, 16);
                dateLabel.FontSize = 14;
                dateLabel.Style = FindResource<Style>("LabelMain");
                // Binding through the grid's BindingContext makes Key the group's value. The
                // format string puts a space before the formatted date.
                dateLabel.SetBinding(Label.TextProperty,
                    new Binding("BindingContext.Key", stringFormat: "{0: dd MMM yyyy}", source: stack));
                dateLabel.SetBinding(Label.TextColorProperty,
                    new Binding("BindingContext.Key", converter: FindResource<IValueConverter>("ScheduleHeaderDateConverter"), source: stack));
                stack.Children.Add(dateLabel);

                return stack;
            }

            private T FindResource<T>(string key)
            {
                // Parents are searched in enumeration order, and the first one holding the key
                // with a value of type T wins. A matching key whose value has the wrong type is
                // skipped.
                if (parentValues != null)
                {
                    foreach (var parent in parentValues)
                    {
                        if (parent is VisualElement element
                            && element.Resources != null
                            && element.Resources.TryGetValue(key, out var value)
                            && value is T typed)
                        {
                            return typed;
                        }
                    }
                }

                if (Application.Current?.Resources != null
                    && Application.Current.Resources.TryGetValue(key, out var appValue)
                    && appValue is T appTyped)
                {
                    return appTyped;
                }

                // With no match, default(T) is returned: null for styles and converters, a default
                // Color for colors.
                return default(T);
            }
        }
    }
}
