/*
 * Code-behind for a window that shows two camera frame images, each on its own canvas, with
 * fit-to-canvas, drag-to-pan and wheel zoom for each one. The fields and handlers come in mirrored
 * pairs: the first set drives BroadcastFrameImage on BroadcastCanvas, and the set ending in 2
 * drives BroadcastFrameImage2 on BroadcastCanvas2. Position is kept in Canvas.Left/Top and size in
 * Width/Height, so fitting, panning and zooming all edit the same values. Closing the window also
 * closes the view model's stream presenter if one is open.
 */
using Ixremex.UI.Wpf.ViewModels;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;

namespace Ixremex.UI.Wpf.Views;

public partial class Broadcast
{
    private double _zoomScale = 1.0;
    private double _zoomScale2 = 1.0;

    /// <summary>
    /// True from a left press on the first image until its release; the first MouseMove handler
    /// pans only while this is set.
    /// </summary>
    private bool _isDragging;
    private bool _isDragging2;
    
    /// <summary>
    /// Canvas-relative point of the last handled mouse event; each move adds the change since this
    /// point, then replaces it.
    /// </summary>
    private Point _lastMousePosition;
    private Point _lastMousePosition2;

    public Broadcast()
    {
        InitializeComponent();
        
        // Does nothing if the DataContext is not a BroadcastViewModel or it has no
        // StreamPresenter.
        Closed += (_, __) =>
        {
            (DataContext as BroadcastViewModel)?.StreamPresenter?.CloseIfOpen();
        };
    }


    /// <summary>
    /// Fits the first image inside its canvas, keeping the aspect ratio, and centers it. The size
    /// comes from width/height if given, otherwise from the bitmap's pixel size. Example: canvas
    /// 800x600 and image 1920x1080 give scaleX 0.4167 and scaleY 0.5556; the smaller one gives
    /// 800x450 at left 0, top 75. Nothing changes if the source is not a BitmapSource, and before
    /// layout the canvas ActualWidth/ActualHeight are 0, which gives a 0x0 image.
    /// </summary>
    public void ResetPreview1(double? width = null, double? height = null)
    {
        _zoomScale = 1.0;

        var canvasWidth = BroadcastCanvas.ActualWidth;
        var canvasHeight = BroadcastCanvas.ActualHeight;

        if (BroadcastFrameImage.Source is BitmapSource bitmap)
        {
            var imageWidth = width ?? bitmap.PixelWidth;
            var imageHeight = height ?? bitmap.PixelHeight;

            var scaleX = canvasWidth / imageWidth;
            var scaleY = canvasHeight / imageHeight;
            var scale = Math.Min(scaleX, scaleY);

            var finalWidth = imageWidth * scale;
            var finalHeight = imageHeight * scale;

            var left = (canvasWidth - finalWidth) / 2;
            var top = (canvasHeight - finalHeight) / 2;

            BroadcastFrameImage.Width = finalWidth;
            BroadcastFrameImage.Height = finalHeight;
            Canvas.SetLeft(BroadcastFrameImage, left);
            Canvas.SetTop(BroadcastFrameImage, top);
        }
    }
    
    /// <summary>
    /// Same fit and centering as ResetPreview1, applied to the second canvas and image.
    /// </summary>
    public void ResetPreview2(double? width = null, double? height = null)
    {
        _zoomScale2 = 1.0;

        var canvasWidth = BroadcastCanvas2.ActualWidth;
        var canvasHeight = BroadcastCanvas2.ActualHeight;

        if (BroadcastFrameImage2.Source is BitmapSource bitmap)
        {
            var imageWidth = width ?? bitmap.PixelWidth;
            var imageHeight = height ?? bitmap.PixelHeight;

            var scaleX = canvasWidth / imageWidth;
            var scaleY = canvasHeight / imageHeight;
            var scale = Math.Min(scaleX, scaleY);

            var finalWidth = imageWidth * scale;
            var finalHeight = imageHeight * scale;

            var left = (canvasWidth - finalWidth) / 2;
            var top = (canvasHeight - finalHeight) / 2;

            BroadcastFrameImage2.Width = finalWidth;
            BroadcastFrameImage2.Height = finalHeight;
            Canvas.SetLeft(BroadcastFrameImage2, left);
            Canvas.SetTop(BroadcastFrameImage2, top);
        }
    }

    /// <summary>
    /// Receives every key except F from Broadcast_OnKeyDown.
    /// </summary>
    public Action<Key> KeyPressedHandler { get; set; }

    /// <summary>
    /// Capturing the mouse keeps move and up events coming to the image even when the pointer
    /// leaves it, so a fast drag still ends in MouseUp.
    /// </summary>
    private void BroadcastFrameImage_MouseDown(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            _isDragging = true;
            _lastMousePosition = e.GetPosition(BroadcastCanvas);
            ((System.Windows.Controls.Image)sender).CaptureMouse();
        }
    }
    
    private void BroadcastFrameImage_MouseDown2(object sender, MouseButtonEventArgs e)
    {
        if (e.ChangedButton == MouseButton.Left)
        {
            _isDragging2 = true;
            _lastMousePosition2 = e.GetPosition(BroadcastCanvas2);
            ((System.Windows.Controls.Image)sender).CaptureMouse();
        }
    }

    /// <summary>
    /// Moves the image by the pointer's change since the last event. Example: last (100,100), now
    /// (110,95), with left 50 and top 20, gives left 60 and top 15. Canvas.GetLeft/GetTop return
    /// NaN if Left/Top were never set, so a fit method has to run first.
    /// </summary>
    private void BroadcastFrameImage_MouseMove(object sender, MouseEventArgs e)
    {
        if (_isDragging)
        {
            var currentMousePosition = e.GetPosition(BroadcastCanvas);
            var deltaX = currentMousePosition.X - _lastMousePosition.X;
            var deltaY = currentMousePosition.Y - _lastMousePosition.Y;

            var newX = Canvas.GetLeft((System.Windows.Controls.Image)sender) + deltaX;
            var newY = Canvas.GetTop((System.Windows.Controls.Image)sender) + deltaY;

            Canvas.SetLeft((System.Windows.Controls.Image)sender, newX);
            Canvas.SetTop((System.Windows.Controls.Image)sender, newY);

            _lastMousePosition = currentMousePosition;
        }
    }
    
    private void BroadcastFrameImage_MouseMove2(object sender, MouseEventArgs e)
    {
        if (_isDragging2)
        {
            var currentMousePosition = e.GetPosition(BroadcastCanvas2);
            var deltaX = currentMousePosition.X - _lastMousePosition2.X;
            var deltaY = currentMousePosition.Y - _lastMousePosition2.Y;

            var newX = Canvas.GetLeft((System.Windows.Controls.Image)sender) + deltaX;
            var newY = Canvas.GetTop((System.Windows.Controls.Image)sender) + deltaY;

            Canvas.SetLeft((System.Windows.Controls.Image)sender, newX);
            Canvas.SetTop((System.Windows.Controls.Image)sender, newY);

            _lastMousePosition2 = currentMousePosition;
        }
    }

    /// <summary>
    /// Ends the drag only if one started on this image, and releases the capture taken in
    /// MouseDown.
    /// </summary>
    private void BroadcastFrameImage_MouseUp(object sender, MouseButtonEventArgs e)
    {
        if (_isDragging)
        {
            _isDragging = false;
            ((System.Windows.Controls.Image)sender).ReleaseMouseCapture();
        }
    }
    
    private void BroadcastFrameImage_MouseUp2(object sender, MouseButtonEventArgs e)
    {
        if (_isDragging2)
        {
            _isDragging2 = false;
            ((System.Windows.Controls.Image)sender).ReleaseMouseCapture();
        }
    }

    /// <summary>
    /// Zooms by 10% per wheel event and keeps the point under the cursor fixed. Example: left 0
    /// with the pointer 200 px into the image and factor 1.1 gives left 0 - 200*0.1 = -20, and
    /// 200*1.1 - 20 = 200, so the point stays put. Zooming out is refused once either side is 250
    /// or less; zooming in has no limit.
    /// </summary>
    private void BroadcastFrameImage_OnMouseWheel(object sender, MouseWheelEventArgs e)
    {
        var image = (System.Windows.Controls.Image)sender;

        var originalLeft = Canvas.GetLeft(image);
        var originalTop = Canvas.GetTop(image);

        var mousePosRelativeToImage = e.GetPosition(image);

        var zoomFactor = (e.Delta > 0) ? 1.1 : 0.9; // Scroll up = zoom in, down = zoom out

        // Minimum size check to prevent zoom-out if below 250x250
        var currentWidth = image.ActualWidth;
        var currentHeight = image.ActualHeight;

        if ((currentWidth <= 250 || currentHeight <= 250) && zoomFactor < 1)
        {
            return;
        }

        var newWidth = image.ActualWidth * zoomFactor;
        var newHeight = image.ActualHeight * zoomFactor;

        image.Width = newWidth;
        image.Height = newHeight;

        var newLeft = originalLeft - (mousePosRelativeToImage.X * (zoomFactor - 1));
        var newTop = originalTop - (mousePosRelativeToImage.Y * (zoomFactor - 1));

        Canvas.SetLeft(image, newLeft);
        Canvas.SetTop(image, newTop);
    }

    /// <summary>
    /// Same zoom as the first wheel handler, and it acts on whichever image raised the event.
    /// </summary>
    private void BroadcastFrameImage_OnMouseWheel2(object sender, MouseWheelEventArgs e)
    {
        var image = (System.Windows.Controls.Image)sender;

        var originalLeft = Canvas.GetLeft(image);
        var originalTop = Canvas.GetTop(image);

        var mousePosRelativeToImage = e.GetPosition(image);

        var zoomFactor = (e.Delta > 0) ? 1.1 : 0.9; // Scroll up = zoom in, down = zoom out

        // Minimum size check to prevent zoom-out if below 250x250
        var currentWidth = image.ActualWidth;
        var currentHeight = image.ActualHeight;

        if ((currentWidth <= 250 || currentHeight <= 250) && zoomFactor < 1)
        {
            return;
        }

        var newWidth = image.ActualWidth * zoomFactor;
        var newHeight = image.ActualHeight * zoomFactor;

        image.Width = newWidth;
        image.Height = newHeight;

        var newLeft = originalLeft - (mousePosRelativeToImage.X * (zoomFactor - 1));
        var newTop = originalTop - (mousePosRelativeToImage.Y * (zoomFactor - 1));

        Canvas.SetLeft(image, newLeft);
        Canvas.SetTop(image, newTop);
    }

    /// <summary>
    /// F switches between borderless maximized and a normal bordered window; the test is on
    /// WindowStyle, so a window maximized with a border goes borderless.
    /// </summary>
    private void Broadcast_OnKeyDown(object sender, KeyEventArgs e)
    {
        switch (e.Key)
        {
            case Key.F:
                if (WindowStyle == WindowStyle.None)
                {
                    WindowState = WindowState.Normal;
                    WindowStyle = WindowStyle.SingleBorderWindow;
                }
                else
                {
                    WindowState = WindowState.Maximized;
                    WindowStyle = WindowStyle.None;
                }
                
                break;
            default:
                // KeyPressedHandler is called without a null check, so it has to be set before any
                // other key arrives.
                KeyPressedHandler(e.Key);
                
                break;
        }
    }
}
