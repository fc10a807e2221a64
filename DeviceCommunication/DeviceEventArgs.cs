/*
 * Carries a detector's new binary detection state to DetectionChanged event handlers.
 */
using System;


namespace BrireNex
{
    public class BasicDetectorEventArgs : EventArgs
    {
        public bool Detected;

        public BasicDetectorEventArgs(bool detected)
        {
            Detected = detected;
        }
    }
}
