/*
 * Shows a QR code that identifies the signed-in user for ePOD and rebuilds it on a timer so each
 * code carries a fresh creation time. Initialize starts a System.Threading.Timer that builds a
 * code at once and again every configured validity period. The refresh command restarts that
 * cycle, and ViewDestroy disposes the timer. Each build reads the session user and the clock, then
 * asks the ePOD service for the image bound through QrCodeImage. Sharing builds its own new code
 * rather than reusing the one on screen.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Alvevo.Arclight.Base.Core.Models.Alvevo;
using Alvevo.Arclight.Base.Core.Resources;
using Alvevo.Arclight.Base.Core.Services;
using Xamarin.Forms;

namespace Alvevo.Arclight.Base.Core.ViewModels
{
    public class EpodQrViewModel : BaseViewModel
    {
        private readonly ISharingService _sharing;
        private readonly IEpodService _epod;
        private Timer _refreshTimer;

        public EpodQrViewModel(ISharingService sharing, IEpodService epod)
        {
            _sharing = sharing;
            _epod = epod;
        }
        public override string Title => AppResource.AccountQr;

        private ImageSource _qrCodeImage;
        public ImageSource QrCodeImage
        {
            get => _qrCodeImage;
            set
            {
                // Skipping an equal value keeps the view from redrawing when the same image is
                // assigned again.
                if (Equals(_qrCodeImage, value))
                    return;
                _qrCodeImage = value;
                RaisePropertyChanged();
            }
        }

        /// <summary>
        /// Read from cloud settings on every access, so each StartTimer call uses the value current
        /// at that moment.
        /// </summary>
        public int QrCodeValidityDuration => Settings.CloudSettings.Ordering.EpodQrCodeValidityDurationInMinutes;

        public override Task Initialize()
        {
            StartTimer();

            return Task.CompletedTask;
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // The timer started in Initialize stops with the screen, so no codes are built after it.
            StopExistingTimer();

            base.ViewDestroy(viewFinishing);
        }

        public ICommand RefreshQrCodeCommand => new Command(RefreshQrCode);
        public ICommand ShareQrCodeCommand => new Command(async () => await ShareQrCodeAsync());

        private void SetQrCodeValue(object state)
        {
            var qrCodeData = GetEpodQrCodeData();
            QrCodeImage = _epod.GetQrImageSource(qrCodeData);
        }

        private EpodQrCodeData GetEpodQrCodeData()
        {
            return new EpodQrCodeData
            {
                UserId = Session.CurrentUser.Id,
                UserFullName = Session.CurrentUser.GetFullName(),
                CreationDateTime = DateTime.Now
            };
        }

        private void StartTimer()
        {
            // A setting of 5 gives a five-minute period; a setting of 0 gives a zero period, so
            // the timer fires once and never repeats.
            var delayInterval = new TimeSpan(0, QrCodeValidityDuration, 0);

            StopExistingTimer();
            // A zero due time builds the first code immediately instead of after one full period.
            _refreshTimer = new Timer(SetQrCodeValue, new object(), new TimeSpan(0, 0, 0), delayInterval);
        }

        private void StopExistingTimer()
        {
            if (_refreshTimer != null)
            {
                _refreshTimer.Dispose();
                _refreshTimer = null;
            }
        }

        private void RefreshQrCode()
        {
            StopExistingTimer();
            StartTimer();
        }

        private async Task ShareQrCodeAsync()
        {
            var qrCodeData = GetEpodQrCodeData();
            var qrCodeStream = _epod.GetQrCodeForEpod(qrCodeData);

            await _sharing.ShareFileAsync(qrCodeStream, "png", "ePOD QR");
        }
    }
}
