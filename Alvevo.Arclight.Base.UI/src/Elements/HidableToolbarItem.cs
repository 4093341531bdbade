/*
 * Toolbar item that hides itself by leaving its page's ToolbarItems collection and shows itself by
 * rejoining it. IsVisible defaults to true and its change callback does the add or remove on the
 * main thread.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.UI.Elements
{
    public class HidableToolbarItem : ToolbarItem
    {
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(propertyName: nameof(IsVisible),
            returnType: typeof(bool),
            declaringType: typeof(HidableToolbarItem),
            defaultValue: true,
            propertyChanged: OnIsVisibleChanged);

        private static void OnIsVisibleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var isVisible = (bool)newValue;
            var toolbarItem = (HidableToolbarItem)bindable;

            // Until the item has a parent the value is only stored; the parent must be a
            // ContentPage or the cast throws.
            if (toolbarItem.Parent == null)
                return;

            var toolbarItems = ((ContentPage)toolbarItem.Parent).ToolbarItems;

            if (isVisible)
            {
                // Membership is checked now but the change is queued to the main thread; the
                // Contains guard keeps it from being added twice.
                if (!toolbarItems.Contains(toolbarItem))
                    Device.BeginInvokeOnMainThread(() => toolbarItems.Add(toolbarItem));
            }
            else
            {
                if (toolbarItems.Contains(toolbarItem))
                    Device.BeginInvokeOnMainThread(() => toolbarItems.Remove(toolbarItem));
            }
        }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }
    }
}
