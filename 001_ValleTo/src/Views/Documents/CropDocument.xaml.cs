/*
 * Loads a photo from raw bytes into a crop canvas hosted on the page. When the user continues, it
 * encodes the cropped region as a JPEG at quality 50, passes the bytes to any generatePDF
 * subscriber and removes the page. Two flags let the continue and cancel handlers act only once
 * each, so repeated taps don't raise the event or navigate twice.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using SkiaSharp;
using SkiaSharp.Views.Forms;
using ValleTo.Helpers;
using System.IO;

namespace ValleTo.Views.Documents
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CropDocument : ContentPage
    {
        private PhotoCropperCanvasView photoCropper;
        private SKBitmap croppedBitmap;
        /// <summary>
        /// Set on the first continue tap and never reset, so later taps do nothing even if encoding
        /// failed.
        /// </summary>
        private bool ContinueAction = false;
        private bool CancelAction = false;
        public delegate void GeneratePDF(byte[] arrayDoc);
        /// <summary>
        /// Subscribers must attach before continue is tapped, or the crop is discarded while the
        /// page still closes.
        /// </summary>
        public event GeneratePDF generatePDF;

        public CropDocument(byte[] im)
        {
            InitializeComponent();
            this.SetIPhoneSafeArea();

            SKBitmap bitmap = BitmapExtensions.LoadBitmapResource(GetType(), im);

            photoCropper = new PhotoCropperCanvasView(bitmap);
            canvasViewHost.Children.Add(photoCropper);
        } 

        private void btnContinuar_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (!ContinueAction)
                {
                    ContinueAction = true;
                    // Kept in a field because the paint handler draws this same bitmap.
                    croppedBitmap = photoCropper.CroppedBitmap;

                    using (MemoryStream mStream = new MemoryStream())
                    {
                        using (SKManagedWStream wStream = new SKManagedWStream(mStream))
                        {
                            croppedBitmap.Encode(wStream, SKEncodedImageFormat.Jpeg, 50);

                            byte[] imageBytes = mStream.ToArray();

                            generatePDF?.Invoke(imageBytes);

                            // The page is removed from the navigation stack directly instead of
                            // being popped.
                            Navigation.RemovePage(this);
                        }
                    }
                }
            }
            catch (Exception)
            {

            }

        }

        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            try
            {
                if (!CancelAction)
                {
                    CancelAction = true;
                    await Navigation.PopAsync();
                }
            }
            catch (Exception)
            {

            }

        }

        private async void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
        {
            SKImageInfo info = args.Info;
            SKCanvas canvas = args.Surface.Canvas;

            canvas.Clear();

            // croppedBitmap is only assigned once continue is tapped.
            canvas.DrawBitmap(croppedBitmap,
                info.Rect,
                BitmapStretch.Uniform,
                BitmapAlignment.Center,
                BitmapAlignment.Center);
        }
    }
}
