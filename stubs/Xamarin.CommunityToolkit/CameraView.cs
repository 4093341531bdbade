// Stand-in for Xamarin.CommunityToolkit.UI.Views.CameraView (not served here): the camera is the device's
// part. Once laid out, without a host the view reports no camera (OnAvailable false) and Shutter fails; a host may set
// CameraView.Host to answer shutter presses with image bytes, which then arrive as MediaCaptured.
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
	public enum CameraOptions
	{
		Default,
		Front,
		Back,
		External
	}

	public enum CameraCaptureMode
	{
		Default,
		Photo,
		Video
	}

	public enum CameraFlashMode
	{
		Off,
		On,
		Auto,
		Torch
	}

	public class MediaCapturedEventArgs : EventArgs
	{
		public MediaCapturedEventArgs(byte[] imageData, double rotation = 0d, string path = null)
		{
			ImageData = imageData;
			Rotation = rotation;
			Path = path;
		}

		public byte[] ImageData { get; }

		public double Rotation { get; }

		public string Path { get; }

		public ImageSource Image => ImageData == null ? null : ImageSource.FromStream(() => new MemoryStream(ImageData));
	}

	public class MediaCaptureFailedEventArgs : EventArgs
	{
		public MediaCaptureFailedEventArgs(string message)
		{
			Message = message;
		}

		public string Message { get; }
	}

	public class CameraView : View
	{
		/// <summary>The device's part: answers a shutter press of a view with the image taken (rotation in degrees).</summary>
		public static Func<CameraView, Task<(byte[] Image, double Rotation)>> Host { get; set; }

		public static readonly BindableProperty CameraOptionsProperty = BindableProperty.Create(nameof(CameraOptions), typeof(CameraOptions), typeof(CameraView), CameraOptions.Default);
		public CameraOptions CameraOptions { get => (CameraOptions)GetValue(CameraOptionsProperty); set => SetValue(CameraOptionsProperty, value); }

		public static readonly BindableProperty CaptureModeProperty = BindableProperty.Create(nameof(CaptureMode), typeof(CameraCaptureMode), typeof(CameraView), CameraCaptureMode.Default);
		public CameraCaptureMode CaptureMode { get => (CameraCaptureMode)GetValue(CaptureModeProperty); set => SetValue(CaptureModeProperty, value); }

		public static readonly BindableProperty FlashModeProperty = BindableProperty.Create(nameof(FlashMode), typeof(CameraFlashMode), typeof(CameraView), CameraFlashMode.Off);
		public CameraFlashMode FlashMode { get => (CameraFlashMode)GetValue(FlashModeProperty); set => SetValue(FlashModeProperty, value); }

		public static readonly BindableProperty ZoomProperty = BindableProperty.Create(nameof(Zoom), typeof(double), typeof(CameraView), 1d);
		public double Zoom { get => (double)GetValue(ZoomProperty); set => SetValue(ZoomProperty, value); }

		public static readonly BindableProperty MaxZoomProperty = BindableProperty.Create(nameof(MaxZoom), typeof(double), typeof(CameraView), 1d);
		public double MaxZoom { get => (double)GetValue(MaxZoomProperty); set => SetValue(MaxZoomProperty, value); }

		public static readonly BindableProperty IsAvailableProperty = BindableProperty.Create(nameof(IsAvailable), typeof(bool), typeof(CameraView), false);
		public bool IsAvailable { get => (bool)GetValue(IsAvailableProperty); set => SetValue(IsAvailableProperty, value); }

		public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(CameraView), false);
		public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }


		public event EventHandler<MediaCapturedEventArgs> MediaCaptured;
		public event EventHandler<MediaCaptureFailedEventArgs> MediaCaptureFailed;
		public event EventHandler<bool> OnAvailable;

		bool _opened;

		/// <summary>The camera opens once the view is laid out on screen; then it reports whether there is one.</summary>
		protected override void OnSizeAllocated(double width, double height)
		{
			base.OnSizeAllocated(width, height);
			if (_opened || width <= 0 || height <= 0)
				return;
			_opened = true;
			IsAvailable = Host != null;
			OnAvailable?.Invoke(this, IsAvailable);
		}

		/// <summary>Takes a picture through the host.</summary>
		public async void Shutter()
		{
			var host = Host;
			if (host == null)
			{
				MediaCaptureFailed?.Invoke(this, new MediaCaptureFailedEventArgs("No camera on this device."));
				return;
			}
			IsBusy = true;
			try
			{
				var (image, rotation) = await host(this);
				MediaCaptured?.Invoke(this, new MediaCapturedEventArgs(image, rotation));
			}
			catch (Exception ex)
			{
				MediaCaptureFailed?.Invoke(this, new MediaCaptureFailedEventArgs(ex.Message));
			}
			finally
			{
				IsBusy = false;
			}
		}
	}
}
