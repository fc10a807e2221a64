using System.Drawing;


namespace BrireNex
{
    /// <summary>
    /// Functional interface that describes devices that can handle images.
    /// </summary>
    public interface ICaptureImageDevice
    {
       /// <summary>
       /// Handlers receive the image through ImgCaptureEventArgs.WebCamImage.
       /// </summary>
       event ImgCaptureEventHandler NewImageAvailable;

       long Start();

       long Pause();

       Bitmap LastImageAvailable { get; }
    }
}
