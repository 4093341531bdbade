/*
 * A note list item whose header tap toggles whether it is expanded. Setting IsExpandable shows or
 * hides the arrow label and resets IsExpanded, which header taps then flip only while the item is
 * expandable.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Views.Templates
{
    public partial class OrderNoteItemView : StackLayout
    {
        public static readonly BindableProperty AttachmentCommandProperty = BindableProperty.Create(nameof(AttachmentCommand), typeof(ICommand), typeof(OrderNoteItemView), defaultBindingMode: BindingMode.TwoWay);
        public ICommand AttachmentCommand
        {
            get { return (ICommand)GetValue(AttachmentCommandProperty); }
            set { SetValue(AttachmentCommandProperty, value); }
        }

		/// <summary>
		/// Defaults to true, and the change callback runs only when the value actually changes. An
		/// item left at the default therefore keeps IsExpanded false, with the arrow visible from
		/// the markup.
		/// </summary>
		public static readonly BindableProperty IsExpandableProperty = BindableProperty.Create(nameof(IsExpandable), typeof(bool), typeof(OrderNoteItemView), true, defaultBindingMode: BindingMode.OneWay, propertyChanged: IsExpandablePropertyChanged);

		private static void IsExpandablePropertyChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (OrderNoteItemView)bindable;

            // Enabling starts the item collapsed. Disabling hides the arrow and forces it
            // expanded, so the content cannot stay hidden.
            if((bool)newValue)
            {
                control.arrowLabel.IsVisible = true;
				control.IsExpanded = false;				
            }
			else
            {
				control.arrowLabel.IsVisible = false;
				control.IsExpanded = true;
			}
        }

		public bool IsExpandable
        {
            get { return (bool)GetValue(IsExpandableProperty); }
            set { SetValue(IsExpandableProperty, value); }
        }

        private bool _isExpanded;
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                _isExpanded = value;
                // With no argument, the notification carries the caller's name, IsExpanded, so
                // bindings on it refresh.
                OnPropertyChanged();
			}
        }
		
        public OrderNoteItemView()
        {
            InitializeComponent();
		}
		
        private void Header_Tapped(object sender, EventArgs e)
        {
           // Taps are ignored on non-expandable items, so they stay expanded.
           if(IsExpandable)
           {
                IsExpanded = !IsExpanded;
           }
        }
    }
}
