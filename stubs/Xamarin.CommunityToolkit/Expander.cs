// Stand-in for Xamarin.CommunityToolkit.UI.Views.Expander (not served here): a Header that, when tapped, shows
// or hides Content (or a view made from ContentTemplate), raising Tapped and running Command.
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
	/// <summary>
	/// A header that toggles IsExpanded when tapped, showing or hiding the content host below it.
	/// When the expander opens with no Content set, the host is filled from ContentTemplate. Each
	/// tap then raises Tapped and runs Command.
	/// </summary>
	public enum ExpanderIconPosition
	{
		Start,
		End
	}

	public class ExpanderTappedEventArgs : EventArgs
	{
	}

	[ContentProperty(nameof(Content))]
	public class Expander : StackLayout
	{
		readonly ContentView headerHost = new ContentView();
		readonly ContentView contentHost = new ContentView { IsVisible = false };

		public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(Expander), null, propertyChanged: (b, o, n) => ((Expander)b).OnHeaderChanged((View)o, (View)n));
		public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(Expander), null, propertyChanged: (b, o, n) => ((Expander)b).OnContentChanged((View)o, (View)n));
		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

		public static readonly BindableProperty ContentTemplateProperty = BindableProperty.Create(nameof(ContentTemplate), typeof(DataTemplate), typeof(Expander), null, propertyChanged: (b, o, n) => ((Expander)b).OnContentTemplateChanged((DataTemplate)o, (DataTemplate)n));
		public DataTemplate ContentTemplate { get => (DataTemplate)GetValue(ContentTemplateProperty); set => SetValue(ContentTemplateProperty, value); }

		public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(Expander), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((Expander)b).OnIsExpandedChanged((bool)o, (bool)n));
		public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

		public static readonly BindableProperty IconPositionProperty = BindableProperty.Create(nameof(IconPosition), typeof(ExpanderIconPosition), typeof(Expander), ExpanderIconPosition.End);
		public ExpanderIconPosition IconPosition { get => (ExpanderIconPosition)GetValue(IconPositionProperty); set => SetValue(IconPositionProperty, value); }

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(Expander), null);
		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(Expander), null);
		public object CommandParameter { get => (object)GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }


		public event EventHandler<ExpanderTappedEventArgs> Tapped;

		public Expander()
		{
			Spacing = 0;
			var tap = new TapGestureRecognizer();
			tap.Tapped += (s, e) => Toggle();
			headerHost.GestureRecognizers.Add(tap);
			Children.Add(headerHost);
			Children.Add(contentHost);
		}

		/// <summary>What a tap on the header does.</summary>
		public void Toggle()
		{
			IsExpanded = !IsExpanded;
			Tapped?.Invoke(this, new ExpanderTappedEventArgs());
			if (Command != null && Command.CanExecute(CommandParameter))
				Command.Execute(CommandParameter);
		}

		void OnHeaderChanged(View oldValue, View newValue) => headerHost.Content = newValue;

		void OnContentChanged(View oldValue, View newValue) => contentHost.Content = newValue;

		void OnContentTemplateChanged(DataTemplate oldValue, DataTemplate newValue)
		{
			if (IsExpanded)
				FillFromTemplate();
		}

		void FillFromTemplate()
		{
			if (ContentTemplate != null && Content == null)
				contentHost.Content = ContentTemplate.CreateContent() as View;
		}

		void OnIsExpandedChanged(bool oldValue, bool newValue)
		{
			if (newValue)
				FillFromTemplate();
			// The content host is shown or hidden at once here, whereas the toolkit Expander
			// animates the change in height.
			contentHost.IsVisible = newValue;
		}
	}
}
