/*
 * Builds the control's content in code: registers item templates and a selector as resources, then
 * shows a stack layout that renders this control's CheckoutAddons through that selector.
 */
using Alvevo.Arclight.Base.UI.DataTemplateSelectors;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Controls
{
    public partial class BoCheckoutAddonsControl : ContentView
    {
        #region Fields

        #endregion

        #region Attributes

        #endregion

        #region Constructors

        public BoCheckoutAddonsControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Properties

        #endregion

        #region Events

        #endregion

        #region Methods

        /// <summary>
        /// Each loader's parentValues is set after its DataTemplate is created because the array
        /// holds that template.
        /// </summary>
        private void InitializeComponent()
        {
            var nameScope = NameScope.GetNameScope(this) ?? new NameScope();
            NameScope.SetNameScope(this, nameScope);
            nameScope.RegisterName("ThisControl", this);
            if (StyleId == null)
            {
                StyleId = "ThisControl";
            }
            ThisControl = this;

            var fileAttachmentLoader = new FileAttachmentTemplateLoader { root = this };
            var fileAttachmentDataTemplate = new DataTemplate(fileAttachmentLoader.LoadDataTemplate);
            fileAttachmentLoader.parentValues = new object[] { fileAttachmentDataTemplate, this };
            Resources.Add("fileAttachmentDataTemplate", fileAttachmentDataTemplate);

            var templateStackStyle = new Style(typeof(StackLayout));
            templateStackStyle.Setters.Add(new Setter { Property = Layout.PaddingProperty, Value = new Thickness(0, 10) });
            Resources.Add("templateStackStyle", templateStackStyle);

            var epodLoader = new EpodTemplateLoader { root = this };
            var epodTemplate = new DataTemplate(epodLoader.LoadDataTemplate);
            epodLoader.parentValues = new object[] { epodTemplate, this };
            Resources.Add("epodTemplate", epodTemplate);

            var textLoader = new TextTemplateLoader { root = this };
            var textTemplate = new DataTemplate(textLoader.LoadDataTemplate);
            textLoader.parentValues = new object[] { textTemplate, this };
            Resources.Add("textTemplate", textTemplate);

            var customerLoader = new CustomerTemplateLoader { root = this };
            var customerTemplate = new DataTemplate(customerLoader.LoadDataTemplate);
            customerLoader.parentValues = new object[] { customerTemplate, this };
            Resources.Add("customerTemplate", customerTemplate);

            var selectLoader = new SelectTemplateLoader { root = this };
            var selectTemplate = new DataTemplate(selectLoader.LoadDataTemplate);
            selectLoader.parentValues = new object[] { selectTemplate, this };
            Resources.Add("selectTemplate", selectTemplate);

            var dateLoader = new DateTemplateLoader { root = this };
            var dateTemplate = new DataTemplate(dateLoader.LoadDataTemplate);
            dateLoader.parentValues = new object[] { dateTemplate, this };
            Resources.Add("dateTemplate", dateTemplate);

            var fileLoader = new FileTemplateLoader { root = this };
            var fileTemplate = new DataTemplate(fileLoader.LoadDataTemplate);
            fileLoader.parentValues = new object[] { fileTemplate, this };
            Resources.Add("fileTemplate", fileTemplate);

            var notEditableTextLoader = new NotEditableTextTemplateLoader { root = this };
            var notEditableTextTemplate = new DataTemplate(notEditableTextLoader.LoadDataTemplate);
            notEditableTextLoader.parentValues = new object[] { notEditableTextTemplate, this };
            Resources.Add("notEditableTextTemplate", notEditableTextTemplate);

            var notEditableFileLoader = new NotEditableFileTemplateLoader { root = this };
            var notEditableFileTemplate = new DataTemplate(notEditableFileLoader.LoadDataTemplate);
            notEditableFileLoader.parentValues = new object[] { notEditableFileTemplate, this };
            Resources.Add("notEditableFileTemplate", notEditableFileTemplate);

            var nonEditableEpodLoader = new NonEditableEpodTemplateLoader { root = this };
            var nonEditableEpodTemplate = new DataTemplate(nonEditableEpodLoader.LoadDataTemplate);
            nonEditableEpodLoader.parentValues = new object[] { nonEditableEpodTemplate, this };
            Resources.Add("nonEditableEpodTemplate", nonEditableEpodTemplate);

            var templateSelector = new CheckoutAddonsTemplateSelector
            {
                NotEditableEpodTemplate = nonEditableEpodTemplate,
                NotEditableFileTemplate = notEditableFileTemplate,
                NotEditableTextTemplate = notEditableTextTemplate,
                FileTemplate = fileTemplate,
                CustomerTemplate = customerTemplate,
                SelectionTemplate = selectTemplate,
                TextTemplate = textTemplate,
                EpodTemplate = epodTemplate,
                DateTemplate = dateTemplate
            };
            Resources.Add("templateSelector", templateSelector);

            var addonsLayout = new StackLayout();
            BindableLayout.SetItemTemplateSelector(addonsLayout, templateSelector);
            addonsLayout.SetBinding(BindableLayout.ItemsSourceProperty, new Binding("CheckoutAddons", source: this));
            addonsLayout.HorizontalOptions = LayoutOptions.FillAndExpand;

            Content = addonsLayout;
        }

        #endregion
    }
}
