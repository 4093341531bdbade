/*
 * Exposes two command properties backed by bindable properties, so a binding context can supply
 * commands for adding and viewing attachments.
 */
using Alvevo.Arclight.Base.Core.Icons;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using System.Windows.Input;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Questions
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AttachmentQuestionView : ContentView
    {
        /// <summary>
        /// Getters and setters go through the bindable property store, so bindings and code share
        /// one value.
        /// </summary>
        public ICommand AddAttachmentCommand
        {
            get => (ICommand)GetValue(AddAttachmentCommandProperty);
            set => SetValue(AddAttachmentCommandProperty, value);
        }

        public ICommand ViewAttachmentCommand
        {
            get => (ICommand)GetValue(ViewAttachmentCommandProperty);
            set => SetValue(ViewAttachmentCommandProperty, value);
        }

        /// <summary>
        /// With no default given, each command is null until bound; TwoWay lets values set on the
        /// view reach the bound source.
        /// </summary>
        public static readonly BindableProperty AddAttachmentCommandProperty = BindableProperty.Create(nameof(AddAttachmentCommand), typeof(ICommand),
            typeof(AttachmentQuestionView), defaultBindingMode: BindingMode.TwoWay);

        public static readonly BindableProperty ViewAttachmentCommandProperty = BindableProperty.Create(nameof(ViewAttachmentCommand), typeof(ICommand),
            typeof(AttachmentQuestionView), defaultBindingMode: BindingMode.TwoWay);

        public AttachmentQuestionView()
        {
            // Loads the XAML-defined content for the view.
            InitializeComponent();
        }
    }
}
