/*
 * Lets the user zoom and pan the content of zoomableContainer with pinch, pan and double-tap
 * gestures, mostly by changing the content's Scale and anchor point. A pinch records its starting
 * scale and moves the anchor to the pinch origin. A pan then moves that anchor so the scaled
 * content shifts. A double tap toggles between normal size and MaxScale. Both flags are set false
 * in the constructor and nothing shown changes them, so running pinch scale is unclamped and the
 * spring-back always runs.
 */
using System;
using Alvevo.Arclight.Base.Core.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace Alvevo.Arclight.Base.UI.Pages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ViewImageAttachmentPage : BaseContentPage<ViewImageAttachmentViewModel>
    {
        /// <summary>
        /// When true, the running pinch scale is clamped to 0.85 through 3.45, which is MaxScale
        /// plus the 15 percent overshoot.
        /// </summary>
        bool _preventPinchWhenMaxMinReached;
        bool _disablePinchFinishedAnimation;

        const double MinScale = 1;
        const double MaxScale = 3;
        const double OVERSHOOT = 0.15;

        /// <summary>
        /// Shared between each gesture's Started and Running events: the scale at pinch start, and
        /// the pan start offset derived from the anchor.
        /// </summary>
        double _startScale, _startX, _startY;

        public ViewImageAttachmentPage()
        {
            InitializeComponent();

            PinchGestureRecognizer pinchGesture = new PinchGestureRecognizer();
            pinchGesture.PinchUpdated += OnPinchUpdated;

            zoomableContainer.GestureRecognizers.Add(pinchGesture);

            var panGesture = new PanGestureRecognizer();
            panGesture.PanUpdated += OnPanUpdated;

            zoomableContainer.GestureRecognizers.Add(panGesture);

            TapGestureRecognizer tapGesture = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            tapGesture.Tapped += OnDoubleTapped;

            zoomableContainer.GestureRecognizers.Add(tapGesture);

            _preventPinchWhenMaxMinReached = false;
            _disablePinchFinishedAnimation = false;
        }

        void OnDoubleTapped(object sender, EventArgs e)
        {
            // Any zoom above 1 resets to scale 1 and zero translation over 250 ms. Otherwise the
            // content zooms to MaxScale around its centre.
            if (zoomableContainer.Content.Scale > 1)
            {
                zoomableContainer.Content.ScaleTo(1, 250, Easing.CubicInOut);
                zoomableContainer.Content.TranslateTo(0, 0, 250, Easing.CubicInOut);
                return;
            }

            zoomableContainer.Content.AnchorX = zoomableContainer.Content.AnchorY = 0.5;
            zoomableContainer.Content.ScaleTo(MaxScale, 250, Easing.CubicInOut);
        }

        void OnPinchUpdated(object sender, PinchGestureUpdatedEventArgs e)
        {
            switch (e.Status)
            {
                case GestureStatus.Started:
                    _startScale = zoomableContainer.Content.Scale;
                    zoomableContainer.Content.AnchorX = e.ScaleOrigin.X;
                    zoomableContainer.Content.AnchorY = e.ScaleOrigin.Y;
                    break;
                case GestureStatus.Running:

                    // e.Scale is used as a per-event factor weighted by the starting scale. For
                    // example, with start and current scale 2 and e.Scale 1.1, the new scale is 2
                    // + 0.1 × 2 = 2.2.
                    double newScale = zoomableContainer.Content.Scale + (e.Scale - 1) * _startScale;

                    if (_preventPinchWhenMaxMinReached)
                    {
                        zoomableContainer.Content.Scale = Math.Clamp(newScale, 0.85, MaxScale * (1 + OVERSHOOT));
                    }
                    else
                    {
                        zoomableContainer.Content.Scale = newScale;
                    }

                    break;
                case GestureStatus.Completed:
                    if (!_disablePinchFinishedAnimation)
                    {
                        // Once the pinch ends, a scale outside the 1 to 3 range springs back to
                        // the nearer limit.
                        if (zoomableContainer.Content.Scale > MaxScale)
                        {
                            zoomableContainer.Content.ScaleTo(MaxScale, 250, Easing.SpringOut);
                        }
                        else if (zoomableContainer.Content.Scale < MinScale)
                        {
                            zoomableContainer.Content.ScaleTo(MinScale, 250, Easing.SpringOut);
                        }
                    }

                    break;
            }
        }

        void OnPanUpdated(object sender, PanUpdatedEventArgs e)
        {
            switch (e.StatusType)
            {
                case GestureStatus.Started:
                    // Store the current anchor position - so we can off
                    // set this value with panning so it appears smooth
                    _startX = (1 - zoomableContainer.Content.AnchorX) * zoomableContainer.Width;
                    // Converts the anchor to a distance. An anchor of 0.5 on a width of 400 gives
                    // _startX = 200.
                    _startY = (1 - zoomableContainer.Content.AnchorY) * zoomableContainer.Height;

                    break;
                case GestureStatus.Running:

                    // Dragging right by 100 gives 1 − (200 + 100) / 400 = 0.25, moving the anchor
                    // left so the zoomed content follows the finger.
                    double newAnchorX = 1 - (_startX + e.TotalX) / zoomableContainer.Width;
                    double newAnchorY = 1 - (_startY + e.TotalY) / zoomableContainer.Height;

                    // Clamping keeps the anchor within the content, so panning stops at its edges.
                    zoomableContainer.Content.AnchorX = (newAnchorX.Clamp(0, 1));
                    zoomableContainer.Content.AnchorY = (newAnchorY.Clamp(0, 1));

                    break;
            }
        }
    }
}
