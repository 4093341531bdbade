// Stand-in for Xamarin.CommunityToolkit.Behaviors.UserStoppedTypingBehavior (not served here): once the text
// of the input view has not changed for StoppedTypingTimeThreshold milliseconds (and is at least
// MinimumLengthThreshold long), it runs Command with CommandParameter (or the text).
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.Behaviors
{
	public class UserStoppedTypingBehavior : Behavior<InputView>
	{
		CancellationTokenSource pending;
		SynchronizationContext context;

		public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(UserStoppedTypingBehavior), null);
		public ICommand Command { get => (ICommand)GetValue(CommandProperty); set => SetValue(CommandProperty, value); }

		public static readonly BindableProperty CommandParameterProperty = BindableProperty.Create(nameof(CommandParameter), typeof(object), typeof(UserStoppedTypingBehavior), null);
		public object CommandParameter { get => (object)GetValue(CommandParameterProperty); set => SetValue(CommandParameterProperty, value); }

		public static readonly BindableProperty StoppedTypingTimeThresholdProperty = BindableProperty.Create(nameof(StoppedTypingTimeThreshold), typeof(int), typeof(UserStoppedTypingBehavior), 1000);
		public int StoppedTypingTimeThreshold { get => (int)GetValue(StoppedTypingTimeThresholdProperty); set => SetValue(StoppedTypingTimeThresholdProperty, value); }

		public static readonly BindableProperty MinimumLengthThresholdProperty = BindableProperty.Create(nameof(MinimumLengthThreshold), typeof(int), typeof(UserStoppedTypingBehavior), 0);
		public int MinimumLengthThreshold { get => (int)GetValue(MinimumLengthThresholdProperty); set => SetValue(MinimumLengthThresholdProperty, value); }

		public static readonly BindableProperty ShouldDismissKeyboardAutomaticallyProperty = BindableProperty.Create(nameof(ShouldDismissKeyboardAutomatically), typeof(bool), typeof(UserStoppedTypingBehavior), false);
		public bool ShouldDismissKeyboardAutomatically { get => (bool)GetValue(ShouldDismissKeyboardAutomaticallyProperty); set => SetValue(ShouldDismissKeyboardAutomaticallyProperty, value); }


		protected override void OnAttachedTo(InputView bindable)
		{
			base.OnAttachedTo(bindable);
			context = SynchronizationContext.Current;
			bindable.TextChanged += OnTextChanged;
			bindable.BindingContextChanged += OnViewBindingContextChanged;
			BindingContext = bindable.BindingContext;
		}

		protected override void OnDetachingFrom(InputView bindable)
		{
			bindable.TextChanged -= OnTextChanged;
			bindable.BindingContextChanged -= OnViewBindingContextChanged;
			pending?.Cancel();
			base.OnDetachingFrom(bindable);
		}

		void OnViewBindingContextChanged(object sender, System.EventArgs e) => BindingContext = ((BindableObject)sender).BindingContext;

		async void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			pending?.Cancel();
			var mine = pending = new CancellationTokenSource();
			try
			{
				await Task.Delay(StoppedTypingTimeThreshold, mine.Token).ConfigureAwait(false);
			}
			catch (TaskCanceledException)
			{
				return;
			}
			var text = e.NewTextValue ?? string.Empty;
			if (text.Length < MinimumLengthThreshold)
				return;
			void Run(object state)
			{
				if (mine.IsCancellationRequested)
					return;
				if (ShouldDismissKeyboardAutomatically && sender is InputView view)
					view.Unfocus();
				var parameter = CommandParameter ?? text;
				if (Command != null && Command.CanExecute(parameter))
					Command.Execute(parameter);
			}
			if (context != null)
				context.Post(Run, null);
			else
				Run(null);
		}
	}
}
