using System;

namespace BrireNex
{
    /// <summary>
    /// BasicDetectors are detectors with are usually in a binary state.
    /// For example, a vibration sensor.
    /// </summary>
    public interface IBasicDetector
    {
        /// <summary>
        /// Returns a long code rather than throwing; callers must check it.
        /// </summary>
        long Start();

        long Pause();

        /// <summary>
        /// Indicates the detection state of the vibration detector device.
        /// </summary>
        bool Detection { get; }

        /// <summary>
        /// Handlers receive the state in BasicDetectorEventArgs.Detected.
        /// </summary>
        event EventHandler<BasicDetectorEventArgs> DetectionChanged;
    }
}
