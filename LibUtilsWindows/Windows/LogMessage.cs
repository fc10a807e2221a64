/*
 * Plain display record for one log line: its timestamp text, its message, and the brush and font
 * weight to draw it with.
 */
using System;
using System.Windows.Media;

namespace ElviMex.Utils.Windows
{
    public class LogMessage
    {
        public string DateTime { get; set; }
        public string Message { get; set; }
        public System.Windows.Media.Brush TextColor { get; set; }
        public System.Windows.FontWeight FontWeight { get; set; }
    }
}
