// Stand-in for the native barcode scanner's CameraView: while it is shown and enabled, the camera
// "sees" the code text given by ALREBEX_CAMERA_CODE and raises OnDetectionFinished.
using Microsoft.Maui.Controls;

namespace BarcodeScanning
{
    [Flags]
    public enum BarcodeFormats
    {
        None = 0,
        QRCode = 1,
        All = ~0,
    }

    public enum CameraFacing { Back, Front }

    public enum CaptureQuality { Medium }

    public class BarcodeResult
    {
        public required string RawValue { get; init; }
    }

    public class OnDetectionFinishedEventArg : EventArgs
    {
        public required IReadOnlyList<BarcodeResult> BarcodeResults { get; init; }
    }

    public class CameraView : View
    {
        private const int FramePeriodMilliseconds = 200;
        private Timer? frames;

        public event EventHandler<OnDetectionFinishedEventArg>? OnDetectionFinished;

        /// <summary>
        /// CameraFacing, TorchOn and CaptureQuality are never used in this stub, and any
        /// BarcodeSymbologies value other than None accepts the code. The real view drives the
        /// camera with these settings and filters by format.
        /// </summary>
        public CameraFacing CameraFacing { get; set; }
        public bool TorchOn { get; set; }
        public CaptureQuality CaptureQuality { get; set; } = CaptureQuality.Medium;
        public bool CameraEnabled { get; set; } = true;
        public BarcodeFormats BarcodeSymbologies { get; set; } = BarcodeFormats.All;
        public bool CaptureNextFrame { get; set; } = true;

        protected override void OnPropertyChanged(string? propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            if (propertyName == nameof(Window))
            {
                frames?.Dispose();
                frames = Window == null ? null : new Timer(_ => CaptureFrame(), null, FramePeriodMilliseconds, FramePeriodMilliseconds);
            }
        }

        private void CaptureFrame()
        {
            if (!CameraEnabled || !CaptureNextFrame)
            {
                return;
            }

            var code = Environment.GetEnvironmentVariable("ALREBEX_CAMERA_CODE");
            var results = string.IsNullOrEmpty(code) || BarcodeSymbologies == BarcodeFormats.None
                ? []
                : new[] { new BarcodeResult { RawValue = code } };
            OnDetectionFinished?.Invoke(this, new OnDetectionFinishedEventArg { BarcodeResults = results });
        }
    }
}
