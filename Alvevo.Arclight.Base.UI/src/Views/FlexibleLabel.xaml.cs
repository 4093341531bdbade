/*
 * Shows a string whole, or, when it holds 30 or more whitespace-separated pieces, in a collapsed
 * form with a tap toggle. Setting Text runs the change callback, which copies the string into
 * LargeLabel and sets which labels are visible. Tapping then swaps ShortLabel and FullLabel.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FlexibleLabel : ContentView
    {

        public static readonly BindableProperty TextProperty = BindableProperty.Create("TextProperty", typeof(string), typeof(FlexibleLabel), null,BindingMode.OneWay,null,new BindableProperty.BindingPropertyChangedDelegate((bindable, oldValue, newValue) => {

            var label_group = (FlexibleLabel)bindable;
           
            
            // A null value leaves the text and visibility unchanged.
            if (newValue!=null)
            {
                label_group.LargeLabel.Text = (string)newValue;

                // Split() with no arguments cuts at each whitespace character, so repeated spaces
                // add empty entries: "a  b" counts 3.
                if (label_group.LargeLabel.Text.Split().Length >= 30)
                {
                    // Long text starts collapsed, with the full form hidden.
                    label_group.ShortLabel.IsVisible = true;
                    label_group.SeeMoreLabel.IsVisible = true;

                    label_group.FullLabel.IsVisible = false;
                    label_group.SeeLessLabel.IsVisible = true;
                }
                else
                {
                    label_group.ShortLabel.IsVisible = false;
                    label_group.SeeMoreLabel.IsVisible = false;

                    label_group.FullLabel.IsVisible = true;
                    label_group.SeeLessLabel.IsVisible = false;



                }



            }


        }), null, null, null);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);

   
            
        
        
        }

        

        

        public FlexibleLabel()
        {
            // Creates the named labels that the Text callback uses.
            InitializeComponent();
        }

        void SeeMoreOrLess_Tapped(object sender, EventArgs e)
        {

            // Each tap inverts both labels, while the link labels keep the visibility that Text
            // set.
            ShortLabel.IsVisible = !ShortLabel.IsVisible;
            FullLabel.IsVisible = !FullLabel.IsVisible;
        }
    }
}
