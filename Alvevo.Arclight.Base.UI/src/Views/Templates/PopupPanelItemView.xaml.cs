/*
 * Defines a Xamarin.Forms popup panel template, built on AbsoluteLayout, whose state comes
 * entirely from bindable properties: a visibility flag, a popup view model, cancel and action
 * commands, and a one-button flag. ClosePanelDialog has the (sender, EventArgs) event-handler
 * signature and only clears the visibility flag. Because that flag binds TwoWay by default, the
 * change flows back to the bound source, so the owner learns the panel was closed.
 */
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.ItemViewModels;
using PopupPanelItemViewModels = Alvevo.Arclight.Base.Core.ItemViewModels.PopupPanelItemViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PopupPanelItemView : AbsoluteLayout
    {
        #region Constants

        /// <summary>
        /// Defaults to false, so the panel counts as hidden until a binding or caller sets it;
        /// TwoWay is what carries ClosePanelDialog's write back to the source.
        /// </summary>
        public static readonly BindableProperty PanelDialogVisibilityProperty = BindableProperty.Create(
            propertyName: nameof(PanelDialogVisibility),
            returnType: typeof(bool),
            declaringType: typeof(PopupPanelItemView),
            defaultValue: false,
            defaultBindingMode: BindingMode.TwoWay);
        /// <summary>
        /// OneWay with a null default: the view only reads the model, and nothing is shown from it
        /// until one is bound.
        /// </summary>
        public static readonly BindableProperty PopupPanelItemViewModelProperty = BindableProperty.Create(
            propertyName: nameof(PopupPanelItemViewModel),
            returnType: typeof(PopupPanelItemViewModels.PopupPanelItemViewModel),
            declaringType: typeof(PopupPanelItemView),
            defaultValue: null,
            defaultBindingMode: BindingMode.OneWay);
        /// <summary>
        /// OneTime means the command is read once when the binding context is applied; replacing
        /// the command on the source later does not reach this view.
        /// </summary>
        public static readonly BindableProperty CancelBtnCommandProperty = BindableProperty.Create(
                                            propertyName: nameof(CancelBtnCommand),
                                              returnType: typeof(ICommand),
                                              declaringType: typeof(PopupPanelItemView),
                                              defaultValue: null,
                                              defaultBindingMode: BindingMode.OneTime);

        /// <summary>
        /// Same OneTime rule as the cancel command, so swap commands by rebinding rather than by
        /// changing the source property.
        /// </summary>
        public static readonly BindableProperty ActionBtnCommandProperty = BindableProperty.Create(
                        propertyName: nameof(ActionBtnCommand),
                          returnType: typeof(ICommand),
                          declaringType: typeof(PopupPanelItemView),
                          defaultValue: null,
                          defaultBindingMode: BindingMode.OneTime);

        /// <summary>
        /// Also OneTime with a false default, so the button layout is fixed by the first bound
        /// value.
        /// </summary>
        public static readonly BindableProperty IsOneButtonProperty = BindableProperty.Create(
                                                            propertyName: nameof(IsOneButton),
                                                              returnType: typeof(bool),
                                                              declaringType: typeof(PopupPanelItemView),
                                                              defaultValue: false,
                                                              defaultBindingMode: BindingMode.OneTime);
        #endregion Constants

        public PopupPanelItemView()
        {            
            // Loads the XAML, compiled at build time per the class attribute, before any bound
            // property is read.
            InitializeComponent();
        }

        #region Properties

        /// <summary>
        /// Each property wraps GetValue and SetValue, so bindings and styles see every change; the
        /// cast unboxes the stored object.
        /// </summary>
        public bool PanelDialogVisibility
        {
            get { return (bool)GetValue(PanelDialogVisibilityProperty); }
            set { SetValue(PanelDialogVisibilityProperty, value); }
        }
        public PopupPanelItemViewModels.PopupPanelItemViewModel PopupPanelItemViewModel
        {
            get { return (PopupPanelItemViewModels.PopupPanelItemViewModel)GetValue(PopupPanelItemViewModelProperty); }
            set { SetValue(PopupPanelItemViewModelProperty, value); }
        }
        public ICommand CancelBtnCommand
        {
            get { return (ICommand)GetValue(CancelBtnCommandProperty); }
            set { SetValue(CancelBtnCommandProperty, value); }
        }
        public ICommand ActionBtnCommand
        {
            get { return (ICommand)GetValue(ActionBtnCommandProperty); }
            set { SetValue(ActionBtnCommandProperty, value); }
        }
        public bool IsOneButton
        {
            get { return (bool)GetValue(IsOneButtonProperty); }
            set { SetValue(IsOneButtonProperty, value); }
        }
        #endregion Properties
        #region Methods

        public void ClosePanelDialog(object sender, System.EventArgs e)
        {
            // Writing through the property rather than the field-less store keeps the TwoWay
            // binding notified.
            PanelDialogVisibility = false;
        }

        #endregion Methods
    }
}
