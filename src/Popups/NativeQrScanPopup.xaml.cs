/*
 * Shows a camera barcode reader in a popup and closes it with the first decoded value. The
 * constructors choose which symbologies the reader looks for, and the buttons switch camera,
 * toggle the torch or close with no result. On the first detection that has results, a flag blocks
 * repeats, haptic feedback fires, frame capture stops, the camera handler is disconnected, and
 * Close is queued on the main thread with the raw value.
 */
using BarcodeScanning;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Devices;
using System.Linq;


namespace AlreBex.Popups;

public partial class NativeQrScanPopup : Popup
{
    /// <summary>
    /// Set on the first non-empty detection so later detection events return early and Close is
    /// requested only once per popup instance.
    /// </summary>
    bool alreadyScanned;
    /// <summary>
    /// Popup for scanning QR code, with multiple barcode format
    /// </summary>
    /// <param name="barcodeFormat">expected barcode format, default QR code</param>
    public NativeQrScanPopup(BarcodeFormats barcodeFormat = BarcodeFormats.QRCode)
    {
        InitializeComponent();
        cameraBarcodeReaderView.BarcodeSymbologies = barcodeFormat;
    }

    /// <summary>
    /// Popup for scanning QR code
    /// </summary>
    /// <param name="twoDimensional">if true, will scan QR codes only, otherwise all formats</param>
    public NativeQrScanPopup(bool twoDimensional = true)
    {
        InitializeComponent();
        if (twoDimensional)
        {
            cameraBarcodeReaderView.BarcodeSymbologies = BarcodeFormats.QRCode;
        }
        else
        {
            cameraBarcodeReaderView.BarcodeSymbologies = BarcodeFormats.All;
        }
    }

    /// <summary>
    /// Haptic errors are logged and swallowed, so a device without vibration still returns the scan
    /// result.
    /// </summary>
    public void HapticFeedbackLongPress()
    {
        try
        {
            HapticFeedback.Perform(HapticFeedbackType.LongPress);
        }
        catch (Microsoft.Maui.ApplicationModel.FeatureNotSupportedException fnsEx)
        {
            System.Console.WriteLine($"Haptic feature not supported : {fnsEx.Message}");
        }
        catch (Exception ex)
        {
            System.Console.WriteLine($"Haptic feature error : {ex.Message}");
        }
    }

    private void SwitchCameraButton_Clicked(object sender, EventArgs e)
    {
        // Any facing other than Back, including Front, becomes Back.
        cameraBarcodeReaderView.CameraFacing =
            cameraBarcodeReaderView.CameraFacing == CameraFacing.Back ?
                CameraFacing.Front :
                CameraFacing.Back;
    }

    private void TorchButton_Clicked(object sender, EventArgs e)
    {
        cameraBarcodeReaderView.TorchOn = !cameraBarcodeReaderView.TorchOn;
    }

    private void CloseButton_Clicked(object sender, EventArgs e)
    {
        Close();
    }

    /// <summary>
    /// Detect barcodes
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void cameraBarcodeReaderView_OnDetectionFinished(object sender, OnDetectionFinishedEventArg e)
    {
        // Detections with no results are ignored and scanning goes on.
        if (e.BarcodeResults.Count > 0)
        {
            if (alreadyScanned)
            {
                return;
            }
            else
                alreadyScanned = true;

            System.Console.WriteLine("Detected barcodes");
            HapticFeedbackLongPress();
            // Only the first barcode's raw value is kept, so it may be null.
            var result = e.BarcodeResults?.FirstOrDefault()?.RawValue;
            System.Console.WriteLine("Barcodes: " + result);
            cameraBarcodeReaderView.CaptureNextFrame = false;

            try
            {
                cameraBarcodeReaderView.Handler?.DisconnectHandler();
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error disconnecting camera: " + ex.Message);
            }

            // Close is queued on the main thread and runs after this handler has returned.
            Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
            {
                Close(result);
            });
        }
    }
}
