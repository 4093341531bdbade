// Stand-in for Syncfusion.XForms.Expander.SfExpander (Syncfusion.Expander.XForms, paid, not served here):
// a Header that, when tapped, shows or hides Content; Expanding/Collapsing may cancel, Expanded/Collapsed follow.
using System;
using Xamarin.Forms;

namespace Syncfusion.XForms.Expander
{
	public enum IconPosition
	{
		Start,
		End
	}

	public class ExpandingAndCollapsingEventArgs : EventArgs
	{
		public bool Cancel { get; set; }
	}

	public class ExpandedAndCollapsedEventArgs : EventArgs
	{
	}

	public class SfExpander : StackLayout
	{
		readonly ContentView headerHost = new ContentView();
		readonly ContentView contentHost = new ContentView { IsVisible = false };

		public static readonly BindableProperty HeaderProperty = BindableProperty.Create(nameof(Header), typeof(View), typeof(SfExpander), null, propertyChanged: (b, o, n) => ((SfExpander)b).OnHeaderChanged((View)o, (View)n));
		public View Header { get => (View)GetValue(HeaderProperty); set => SetValue(HeaderProperty, value); }

		public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(SfExpander), null, propertyChanged: (b, o, n) => ((SfExpander)b).OnContentChanged((View)o, (View)n));
		public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

		public static readonly BindableProperty IsExpandedProperty = BindableProperty.Create(nameof(IsExpanded), typeof(bool), typeof(SfExpander), false, BindingMode.TwoWay, propertyChanged: (b, o, n) => ((SfExpander)b).OnIsExpandedChanged((bool)o, (bool)n));
		public bool IsExpanded { get => (bool)GetValue(IsExpandedProperty); set => SetValue(IsExpandedProperty, value); }

		/// <summary>
		/// This stub only stores AnimationDuration: OnIsExpandedChanged shows or hides the content
		/// at once, unlike Syncfusion's SfExpander, which animates the change over this many
		/// milliseconds.
		/// </summary>
		public static readonly BindableProperty AnimationDurationProperty = BindableProperty.Create(nameof(AnimationDuration), typeof(int), typeof(SfExpander), 200);
		public int AnimationDuration { get => (int)GetValue(AnimationDurationProperty); set => SetValue(AnimationDurationProperty, value); }

		public static readonly BindableProperty HeaderBackgroundColorProperty = BindableProperty.Create(nameof(HeaderBackgroundColor), typeof(Color), typeof(SfExpander), Color.Default, propertyChanged: (b, o, n) => ((SfExpander)b).OnHeaderBackgroundChanged((Color)o, (Color)n));
		public Color HeaderBackgroundColor { get => (Color)GetValue(HeaderBackgroundColorProperty); set => SetValue(HeaderBackgroundColorProperty, value); }

		/// <summary>
		/// This stub draws no expand or collapse icon, so HeaderIconPosition and IconColor change
		/// nothing on screen, unlike Syncfusion's SfExpander, which places and tints an icon in the
		/// header.
		/// </summary>
		public static readonly BindableProperty HeaderIconPositionProperty = BindableProperty.Create(nameof(HeaderIconPosition), typeof(IconPosition), typeof(SfExpander), IconPosition.End);
		public IconPosition HeaderIconPosition { get => (IconPosition)GetValue(HeaderIconPositionProperty); set => SetValue(HeaderIconPositionProperty, value); }

		public static readonly BindableProperty IconColorProperty = BindableProperty.Create(nameof(IconColor), typeof(Color), typeof(SfExpander), Color.Default);
		public Color IconColor { get => (Color)GetValue(IconColorProperty); set => SetValue(IconColorProperty, value); }


		public event EventHandler<ExpandingAndCollapsingEventArgs> Expanding;
		public event EventHandler<ExpandingAndCollapsingEventArgs> Collapsing;
		public event EventHandler<ExpandedAndCollapsedEventArgs> Expanded;
		public event EventHandler<ExpandedAndCollapsedEventArgs> Collapsed;

		public SfExpander()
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
			var args = new ExpandingAndCollapsingEventArgs();
			if (IsExpanded)
				Collapsing?.Invoke(this, args);
			else
				Expanding?.Invoke(this, args);
			if (!args.Cancel)
				IsExpanded = !IsExpanded;
		}

		void OnHeaderChanged(View oldValue, View newValue) => headerHost.Content = newValue;

		void OnContentChanged(View oldValue, View newValue) => contentHost.Content = newValue;

		void OnHeaderBackgroundChanged(Color oldValue, Color newValue) => headerHost.BackgroundColor = newValue;

		void OnIsExpandedChanged(bool oldValue, bool newValue)
		{
			contentHost.IsVisible = newValue;
			if (newValue)
				Expanded?.Invoke(this, new ExpandedAndCollapsedEventArgs());
			else
				Collapsed?.Invoke(this, new ExpandedAndCollapsedEventArgs());
		}
	}
}
