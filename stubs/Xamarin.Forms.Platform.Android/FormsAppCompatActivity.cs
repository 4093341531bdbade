// Stand-in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity (no Android, no rendering):
// LoadApplication makes the Forms application current and shows its MainPage (FormsHost tracks what is shown);
// the activity lifecycle becomes the application's start / sleep / resume, as on Android.
using System;
using Android.App;
using Android.OS;
using AndroidX.AppCompat.App;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : AppCompatActivity
    {
        private enum LifecycleState { None, Create, Start, Restart, Resume, Pause, Stop, Destroy }

        private Xamarin.Forms.Application _application;
        private LifecycleState _previousState;
        private LifecycleState _currentState;

        /// <summary>
        /// Stored only and never read in this stub, unlike Xamarin.Forms on Android, which inflates
        /// these layout resources for the tab bar and the toolbar.
        /// </summary>
        public static int TabLayoutResource { get; set; }

        public static int ToolbarResource { get; set; }

        public event EventHandler<EventArgs> BackPressed;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            FormsHost.CurrentActivity = this;
            SetState(LifecycleState.Create);
        }

        protected void LoadApplication(Xamarin.Forms.Application application)
        {
            _application = application ?? throw new ArgumentNullException(nameof(application));
            FormsHost.CurrentActivity = this;
            FormsHost.Show(application);
            // Loaded after the activity already started: the application starts now.
            if (_currentState == LifecycleState.Start || _currentState == LifecycleState.Resume)
                application.SendStart();
        }

        protected override void OnStart()
        {
            base.OnStart();
            SetState(LifecycleState.Start);
        }

        protected override void OnRestart()
        {
            base.OnRestart();
            SetState(LifecycleState.Restart);
        }

        protected override void OnResume()
        {
            base.OnResume();
            FormsHost.CurrentActivity = this;
            SetState(LifecycleState.Resume);
        }

        protected override void OnPause()
        {
            base.OnPause();
            SetState(LifecycleState.Pause);
        }

        protected override void OnStop()
        {
            base.OnStop();
            SetState(LifecycleState.Stop);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            SetState(LifecycleState.Destroy);
        }

        public override void OnBackPressed()
        {
            if (BackPressed != null)
            {
                BackPressed(this, EventArgs.Empty);
                return;
            }
            if (FormsHost.SendBackButtonPressed())
                return;
            base.OnBackPressed();
        }

        private void SetState(LifecycleState state)
        {
            _previousState = _currentState;
            _currentState = state;
            if (_application == null)
                return;

            if (_previousState == LifecycleState.Create && _currentState == LifecycleState.Start)
                _application.SendStart();
            else if (_previousState == LifecycleState.Restart && _currentState == LifecycleState.Start)
                _application.SendResume();
            else if (_previousState == LifecycleState.Pause && _currentState == LifecycleState.Stop)
                _application.SendSleep();
        }
    }
}
