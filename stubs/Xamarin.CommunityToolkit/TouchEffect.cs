// Stand-in for Xamarin.CommunityToolkit.Effects.TouchEffect (not served here): its attached properties; a
// view given a Command gets a tap recogniser that runs the Command with CommandParameter. The native ripple
// animation is the platform's part, so its settings are only kept.
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Effects
{
	/// <summary>
	/// Attached properties for touch behaviour. Setting Command on a View adds one tap recogniser,
	/// kept in the private Tap property so it is added only once. A tap runs Command through Touch
	/// unless the view is unavailable or disabled.
	/// </summary>
	public static class TouchEffect
	{
		public static readonly BindableProperty CommandProperty = BindableProperty.CreateAttached("Command", typeof(ICommand), typeof(TouchEffect), null, propertyChanged: OnCommandChanged);
		public static ICommand GetCommand(BindableObject view) => (ICommand)view.GetValue(CommandProperty);
		public static void SetCommand(BindableObject view, ICommand value) => view.SetValue(CommandProperty, value);

		public static readonly BindableProperty CommandParameterProperty = BindableProperty.CreateAttached("CommandParameter", typeof(object), typeof(TouchEffect), null);
		public static object GetCommandParameter(BindableObject view) => (object)view.GetValue(CommandParameterProperty);
		public static void SetCommandParameter(BindableObject view, object value) => view.SetValue(CommandParameterProperty, value);

		public static readonly BindableProperty LongPressCommandProperty = BindableProperty.CreateAttached("LongPressCommand", typeof(ICommand), typeof(TouchEffect), null);
		public static ICommand GetLongPressCommand(BindableObject view) => (ICommand)view.GetValue(LongPressCommandProperty);
		public static void SetLongPressCommand(BindableObject view, ICommand value) => view.SetValue(LongPressCommandProperty, value);

		public static readonly BindableProperty LongPressCommandParameterProperty = BindableProperty.CreateAttached("LongPressCommandParameter", typeof(object), typeof(TouchEffect), null);
		public static object GetLongPressCommandParameter(BindableObject view) => (object)view.GetValue(LongPressCommandParameterProperty);
		public static void SetLongPressCommandParameter(BindableObject view, object value) => view.SetValue(LongPressCommandParameterProperty, value);

		public static readonly BindableProperty IsAvailableProperty = BindableProperty.CreateAttached("IsAvailable", typeof(bool), typeof(TouchEffect), true);
		public static bool GetIsAvailable(BindableObject view) => (bool)view.GetValue(IsAvailableProperty);
		public static void SetIsAvailable(BindableObject view, bool value) => view.SetValue(IsAvailableProperty, value);

		public static readonly BindableProperty NativeAnimationProperty = BindableProperty.CreateAttached("NativeAnimation", typeof(bool), typeof(TouchEffect), false);
		public static bool GetNativeAnimation(BindableObject view) => (bool)view.GetValue(NativeAnimationProperty);
		public static void SetNativeAnimation(BindableObject view, bool value) => view.SetValue(NativeAnimationProperty, value);

		public static readonly BindableProperty NativeAnimationColorProperty = BindableProperty.CreateAttached("NativeAnimationColor", typeof(Color), typeof(TouchEffect), Color.Default);
		public static Color GetNativeAnimationColor(BindableObject view) => (Color)view.GetValue(NativeAnimationColorProperty);
		public static void SetNativeAnimationColor(BindableObject view, Color value) => view.SetValue(NativeAnimationColorProperty, value);

		public static readonly BindableProperty NativeAnimationRadiusProperty = BindableProperty.CreateAttached("NativeAnimationRadius", typeof(int), typeof(TouchEffect), -1);
		public static int GetNativeAnimationRadius(BindableObject view) => (int)view.GetValue(NativeAnimationRadiusProperty);
		public static void SetNativeAnimationRadius(BindableObject view, int value) => view.SetValue(NativeAnimationRadiusProperty, value);

		public static readonly BindableProperty NativeAnimationShadowRadiusProperty = BindableProperty.CreateAttached("NativeAnimationShadowRadius", typeof(int), typeof(TouchEffect), -1);
		public static int GetNativeAnimationShadowRadius(BindableObject view) => (int)view.GetValue(NativeAnimationShadowRadiusProperty);
		public static void SetNativeAnimationShadowRadius(BindableObject view, int value) => view.SetValue(NativeAnimationShadowRadiusProperty, value);


		static readonly BindableProperty TapProperty = BindableProperty.CreateAttached("Tap", typeof(TapGestureRecognizer), typeof(TouchEffect), null);

		static void OnCommandChanged(BindableObject bindable, object oldValue, object newValue)
		{
			if (!(bindable is View view) || view.GetValue(TapProperty) != null)
				return;
			var tap = new TapGestureRecognizer();
			tap.Tapped += (s, e) => Touch(view);
			view.SetValue(TapProperty, tap);
			view.GestureRecognizers.Add(tap);
		}

		/// <summary>What a touch of the view does: its Command with its CommandParameter.</summary>
		public static void Touch(BindableObject view)
		{
			if (!GetIsAvailable(view) || (view is VisualElement element && !element.IsEnabled))
				return;
			var command = GetCommand(view);
			var parameter = GetCommandParameter(view);
			if (command != null && command.CanExecute(parameter))
				command.Execute(parameter);
		}

		/// <summary>What a long press of the view does: its LongPressCommand.</summary>
		public static void LongPress(BindableObject view)
		{
			// Nothing in this stub calls LongPress, so LongPressCommand runs only when code calls
			// it, whereas the toolkit effect runs it itself after a long press.
			var command = GetLongPressCommand(view);
			var parameter = GetLongPressCommandParameter(view) ?? GetCommandParameter(view);
			if (command != null && command.CanExecute(parameter))
				command.Execute(parameter);
		}
	}
}
