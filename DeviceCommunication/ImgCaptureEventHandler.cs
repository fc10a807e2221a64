using System;
using System.Drawing;

namespace BrireNex
{
    /// <summary>
    /// Represents a delegate method that handles the event raised when a new image of a WebcamDevice is available
    /// </summary>
    /// <param name="source">Where the event is retrieved</param>
    /// <param name="e">Event value</param>
    public delegate void ImgCaptureEventHandler(object source, ImgCaptureEventArgs e);

    /// <summary>
    /// Provides data for ImgCaptureEventArgs
    /// </summary>
    public class ImgCaptureEventArgs : EventArgs
    {
        /// <summary>
        /// Stays null when built with the parameterless constructor, so handlers must check
        /// WebCamImage for null.
        /// </summary>
        private Image m_img;

        /// <summary>
        /// Initializes a new instance of the ImgCaptureEventArgs class
        /// </summary>
        public ImgCaptureEventArgs()
            : base()
        {
            m_img = null;
        }

        /// <summary>
        /// Initializes a new instance of the ImgCaptureEventArgs class with an image
        /// </summary>
        /// <param name="img">Image to handle when the event is raised</param>
        public ImgCaptureEventArgs(Image img)
            : base()
        {
            // Only the reference is stored. The caller and every handler share the same Image, so
            // disposing it elsewhere affects them all.
            m_img = img;
        }

        /// <summary>
        /// Gets or sets the last image captured by he device
        /// </summary>
        public Image WebCamImage
        {
            get
            {
                return m_img;
            }
            set
            {
                m_img = value;
            }
        }
    }
}
