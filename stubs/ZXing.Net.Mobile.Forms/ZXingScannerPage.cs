// Stand-in for the ZXing.Net.Mobile(.Forms) packages (camera barcode scanner page), written from the app's calls.
// The camera is a device: a host (the phone stand-in) hands the scanned text to RaiseScanResult.
using System;
using Xamarin.Forms;
using ZXing.Mobile;

namespace ZXing
{
    /// <summary>A decoded barcode.</summary>
    public class Result
    {
        public Result(string text) { Text = text; }
        public string Text { get; }
    }
}

namespace ZXing.Mobile
{
    public delegate void ScanResultDelegate(ZXing.Result result);
}

namespace ZXing.Net.Mobile.Forms
{
    /// <summary>A page that scans while it is shown and reports each code read through OnScanResult.</summary>
    public class ZXingScannerPage : ContentPage
    {
        public event ScanResultDelegate OnScanResult;

        /// <summary>True while the camera is reading codes; the page starts scanning when it appears.</summary>
        public bool IsScanning { get; set; }

        public ZXingScannerPage()
        {
            Content = new Label { Text = "Point the camera at a code", HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            IsScanning = true;
        }

        protected override void OnDisappearing()
        {
            IsScanning = false;
            base.OnDisappearing();
        }

        /// <summary>Called by the host's camera with the text of a code read; false when the page is not scanning.</summary>
        public bool RaiseScanResult(string text)
        {
            if (text == null) throw new ArgumentNullException(nameof(text));
            if (!IsScanning) return false;
            OnScanResult?.Invoke(new Result(text));
            return true;
        }
    }
}
