/*
 * Builds the question page's view tree in code. Three lazily loaded row templates feed a selector
 * that the questions stack uses for each item bound from TaskQuestions. Around it sit a top bar
 * bound to the context's DataContext, a loading bar, a Save footer and an upload-source popup
 * spanning all three rows.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Alvevo.Arclight.Base.Core.ViewModels;

using Alvevo.Arclight.Base.UI.DataTemplateSelectors;
using Syncfusion.XForms.ProgressBar;
using Syncfusion.XForms.Buttons;
using Syncfusion.XForms.Border;
using Xamarin.CommunityToolkit.Effects;
using Alvevo.Arclight.Base.UI.Resources;
using Alvevo.Arclight.Base.UI.Views;
namespace Alvevo.Arclight.Base.UI.Pages
{
    public partial class QuestionPage : BaseContentPage<QuestionViewModel>
    {
        /// <summary>
        /// The popup is added to the grid last, so it sits above the other rows.
        /// </summary>
        void InitializeComponent()
        {
            var appResources = Application.Current.Resources;

            This = this;
            this.SetBinding(Page.TitleProperty, "Title");
            this.SetValue(VisualElement.BackgroundColorProperty, Color.White);
            this.SetValue(BaseContentPage<QuestionViewModel>.IsTopBarVisibleProperty, true);
            this.SetValue(NavigationPage.HasNavigationBarProperty, false);

            var attachmentQuestionTemplate = new DataTemplate();
            ((Xamarin.Forms.Internals.IDataTemplate)attachmentQuestionTemplate).LoadTemplate =
                new AttachmentQuestionTemplateLoader { parentValues = new object[] { attachmentQuestionTemplate, this }, root = this }.LoadDataTemplate;
            this.Resources.Add("AttachmentQuestionTemplate", attachmentQuestionTemplate);

            var textQuestionTemplate = new DataTemplate();
            ((Xamarin.Forms.Internals.IDataTemplate)textQuestionTemplate).LoadTemplate =
                new TextQuestionTemplateLoader { parentValues = new object[] { textQuestionTemplate, this }, root = this }.LoadDataTemplate;
            this.Resources.Add("TextQuestionTemplate", textQuestionTemplate);

            var dropdownQuestionTemplate = new DataTemplate();
            ((Xamarin.Forms.Internals.IDataTemplate)dropdownQuestionTemplate).LoadTemplate =
                new DropdownQuestionTemplateLoader { parentValues = new object[] { dropdownQuestionTemplate, this }, root = this }.LoadDataTemplate;
            this.Resources.Add("DropdownQuestionTemplate", dropdownQuestionTemplate);

            var questionTemplateSelector = new QuestionTemplateSelector
            {
                AttachmentQuestionTemplate = attachmentQuestionTemplate,
                TextQuestionTemplate = textQuestionTemplate,
                DropdownQuestionTemplate = dropdownQuestionTemplate
            };
            this.Resources.Add("QuestionTemplateSelector", questionTemplateSelector);

            // Top bar
            var topBar = new Grid();
            topBar.SetBinding(BindableObject.BindingContextProperty, new Binding("BindingContext.DataContext", source: this));
            topBar.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("3*, *"));
            topBar.SetValue(Grid.RowSpacingProperty, 0d);

            var titleLabel = new Label();
            titleLabel.SetValue(Element.AutomationIdProperty, "titleTasksPage");
            titleLabel.Style = (Style)appResources["HeaderTitleLeft"];
            titleLabel.SetBinding(Label.TextProperty, "Title");
            topBar.Children.Add(titleLabel);

            var iconLabel = new Label();
            iconLabel.SetValue(VisualElement.IsVisibleProperty, false);
            iconLabel.SetValue(Grid.ColumnProperty, 1);
            iconLabel.Style = (Style)appResources["IconFontArclight"];
            iconLabel.SetValue(Label.TextProperty, "\uE85E");
            iconLabel.SetValue(Label.PaddingProperty, new Thickness(16d, 0d));
            iconLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.End);
            iconLabel.SetValue(Label.TextColorProperty, Color.White);
            topBar.Children.Add(iconLabel);

            this.SetValue(BaseContentPage<QuestionViewModel>.TopBarContentProperty, topBar);

            // Content
            var content = new Grid();
            content.SetValue(VisualElement.BackgroundColorProperty, Color.Transparent);
            content.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("auto, *, auto"));
            content.SetValue(Grid.RowSpacingProperty, 0d);

            var progressBar = new SfLinearProgressBar();
            progressBar.SetValue(Grid.RowProperty, 0);
            progressBar.SetBinding(VisualElement.IsVisibleProperty, "IsLoading");
            content.Children.Add(progressBar);

            var scrollView = new ScrollView();
            scrollView.SetValue(Grid.RowProperty, 1);
            var questionsLayout = new StackLayout();
            questionsLayout.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(16d));
            questionsLayout.SetValue(StackLayout.SpacingProperty, 24d);
            questionsLayout.SetBinding(BindableLayout.ItemsSourceProperty, "TaskQuestions");
            questionsLayout.SetValue(BindableLayout.ItemTemplateSelectorProperty, questionTemplateSelector);
            scrollView.Content = questionsLayout;
            content.Children.Add(scrollView);

            var footer = new StackLayout();
            footer.SetValue(Grid.RowProperty, 2);
            footer.Padding = (Thickness)appResources["SpacingSize"];
            footer.Style = (Style)appResources["BaseStackLayout"];
            footer.SetValue(View.HorizontalOptionsProperty, LayoutOptions.FillAndExpand);
            footer.SetValue(VisualElement.IsVisibleProperty, true);
            footer.SetValue(View.VerticalOptionsProperty, LayoutOptions.End);

            var footerSeparator = new BoxView();
            footerSeparator.SetValue(View.MarginProperty, new Thickness(-16d, -16d, -16d, 8d));
            footerSeparator.Style = (Style)appResources["Separator"];
            footer.Children.Add(footerSeparator);

            var saveButton = new SfButton();
            saveButton.SetValue(SfBorder.CornerRadiusProperty, new Thickness(50d));
            saveButton.Style = (Style)appResources["MainButton"];
            saveButton.Text = (string)new TranslateExtension { Text = "Save" }.ProvideValue(null);
            saveButton.SetValue(View.VerticalOptionsProperty, LayoutOptions.EndAndExpand);
            saveButton.SetBinding(SfButton.CommandProperty, "SaveCommand");
            footer.Children.Add(saveButton);
            content.Children.Add(footer);

            // Upload popup
            var popup = new PopupView();
            popup.SetValue(Grid.RowProperty, 0);
            popup.SetValue(Grid.RowSpanProperty, 3);
            popup.SetBinding(PopupView.IsPopupVisibleProperty, "IsPopupVisible");

            var popupContent = new ContentView();
            var popupGrid = new Grid();
            popupGrid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("auto, auto, auto"));

            var uploadFromLabel = new Label();
            uploadFromLabel.SetValue(Grid.RowProperty, 0);
            uploadFromLabel.FontSize = 14;
            uploadFromLabel.Style = (Style)appResources["LabelMain"];
            uploadFromLabel.Text = (string)new TranslateExtension { Text = "UploadFrom" }.ProvideValue(null);
            popupGrid.Children.Add(uploadFromLabel);

            var popupSeparator = new BoxView();
            popupSeparator.SetValue(Grid.RowProperty, 1);
            popupSeparator.SetValue(View.MarginProperty, new Thickness(0d, 5d));
            popupSeparator.Style = (Style)appResources["Separator"];
            popupGrid.Children.Add(popupSeparator);

            var sourcesGrid = new Grid();
            sourcesGrid.SetValue(Grid.RowProperty, 2);
            sourcesGrid.SetValue(Grid.RowDefinitionsProperty, new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("auto, auto"));
            sourcesGrid.SetValue(View.MarginProperty, new Thickness(0d, 0d, 0d, 10d));

            var deviceFilesGrid = new Grid();
            deviceFilesGrid.SetValue(Grid.RowProperty, 0);
            deviceFilesGrid.SetBinding(VisualElement.IsVisibleProperty, "IsDeviceFileAllow");
            deviceFilesGrid.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0d, 10d));
            deviceFilesGrid.SetValue(TouchEffect.NativeAnimationProperty, true);
            deviceFilesGrid.SetValue(TouchEffect.NativeAnimationColorProperty, (Color)appResources["RippleColor"]);
            deviceFilesGrid.SetBinding(TouchEffect.CommandProperty, "PickFileCommand");
            deviceFilesGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("auto, *"));

            var deviceFilesIcon = new Label();
            deviceFilesIcon.SetValue(Grid.ColumnProperty, 0);
            deviceFilesIcon.FontFamily = (string)appResources["FontAwesomeSolid"];
            deviceFilesIcon.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            deviceFilesIcon.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            deviceFilesIcon.SetValue(Label.TextProperty, "\uF07B");
            deviceFilesGrid.Children.Add(deviceFilesIcon);

            var deviceFilesLabel = new Label();
            deviceFilesLabel.SetValue(Grid.ColumnProperty, 1);
            deviceFilesLabel.SetValue(Label.PaddingProperty, new Thickness(10d, 0d, 0d, 0d));
            deviceFilesLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            deviceFilesLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
            deviceFilesLabel.Style = (Style)appResources["LabelSecondary"];
            deviceFilesLabel.FontSize = 12;
            deviceFilesLabel.Text = (string)new TranslateExtension { Text = "DeviceFiles" }.ProvideValue(null);
            deviceFilesGrid.Children.Add(deviceFilesLabel);
            sourcesGrid.Children.Add(deviceFilesGrid);

            var cameraGrid = new Grid();
            cameraGrid.SetValue(Grid.RowProperty, 1);
            cameraGrid.SetBinding(VisualElement.IsVisibleProperty, "IsCameraAllow");
            cameraGrid.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0d, 10d));
            cameraGrid.SetValue(TouchEffect.NativeAnimationProperty, true);
            cameraGrid.SetValue(TouchEffect.NativeAnimationColorProperty, (Color)appResources["RippleColor"]);
            cameraGrid.SetBinding(TouchEffect.CommandProperty, "TakePhotoCommand");
            cameraGrid.SetValue(Grid.ColumnDefinitionsProperty, new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("auto, *"));

            var cameraIcon = new Label();
            cameraIcon.SetValue(Grid.ColumnProperty, 0);
            cameraIcon.FontFamily = (string)appResources["FontAwesomeSolid"];
            cameraIcon.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            cameraIcon.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
            cameraIcon.SetValue(Label.TextProperty, "\uF030");
            cameraGrid.Children.Add(cameraIcon);

            var cameraLabel = new Label();
            cameraLabel.SetValue(Grid.ColumnProperty, 1);
            cameraLabel.SetValue(Label.PaddingProperty, new Thickness(10d, 0d, 0d, 0d));
            cameraLabel.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);
            cameraLabel.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Start);
            cameraLabel.Style = (Style)appResources["LabelSecondary"];
            cameraLabel.FontSize = 12;
            cameraLabel.Text = (string)new TranslateExtension { Text = "Camera" }.ProvideValue(null);
            cameraGrid.Children.Add(cameraLabel);
            sourcesGrid.Children.Add(cameraGrid);

            popupGrid.Children.Add(sourcesGrid);
            popupContent.SetValue(ContentView.ContentProperty, popupGrid);
            popup.SetValue(PopupView.PopupContentProperty, popupContent);
            content.Children.Add(popup);

            this.SetValue(ContentPage.ContentProperty, content);
        }

        /// <summary>
        /// Set to the page itself at the start of InitializeComponent.
        /// </summary>
        private QuestionPage This;

        /// <summary>
        /// Template loaders of the three question rows: each builds the row view of the matching
        /// template of QuestionPage.QuestionTemplates (attachment, text, dropdown).
        /// </summary>
        private sealed class AttachmentQuestionTemplateLoader
        {
            internal object[] parentValues;
            internal QuestionPage root;
            /// <summary>
            /// Runs through the DataTemplate's LoadTemplate whenever a row view is needed,
            /// returning the content of the template built by CreateAttachmentQuestionTemplate.
            /// </summary>
            internal object LoadDataTemplate() => CreateAttachmentQuestionTemplate().CreateContent();
        }

        private sealed class TextQuestionTemplateLoader
        {
            internal object[] parentValues;
            internal QuestionPage root;
            internal object LoadDataTemplate() => CreateTextQuestionTemplate().CreateContent();
        }

        private sealed class DropdownQuestionTemplateLoader
        {
            internal object[] parentValues;
            internal QuestionPage root;
            internal object LoadDataTemplate() => CreateDropdownQuestionTemplate().CreateContent();
        }
    }
}
