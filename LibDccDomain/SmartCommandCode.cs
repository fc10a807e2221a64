/*
 * Names used for an XML message format, command codes and the starting values of the command-code
 * ranges.
 */
namespace LibDccDomain
{
    public static class SmartCommandXML
    {
        public const string ROOT = "root";
        /// <summary>
        /// The closing tag of the ROOT element, written as literal text.
        /// </summary>
        public const string END_OF_MESSAGE = "</root>";
        public const string GRP_SMART_CMD = "smartCommand";
        public const string DATA = "data";
        public const string ERRORS = "errors";
        public const string ERROR = "error";
    }

    /// <summary>
    /// The codes form numeric ranges: loco-file and image commands start at 0, the next group at
    /// 100 and the sequencer at 200. The range starts match the constants in SmartCommandConst.
    /// </summary>
    public enum SmartCommandCode
    {
        setLocoFile = 0,
        setLocoImageFile = 1,
        getLocoFilesList = 2,
        getLocoFile = 3,
        getLocoImageFile = 4,
        setTrackPower = 100,
        setSpeed = 101,
        startSequencer = 200
    }

    public class SmartCommandConst
    {
        public const int CODE_FIRST_TENCH_BENCH = 100;
        public const int CODE_FIRST_SEQUENCER = 200;

        public SmartCommandConst()
        {
             
        }
    }
}
