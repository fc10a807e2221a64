using System;
using System.Linq;

namespace BrireNex
{
    /// <summary>
    /// Abstract class for standards Arduino SerialPort devices.
    /// Manages an error code in the case of the identification (philosophy) of the device can not be validated.
    /// Factorizes the code in the identification of the device.
    /// </summary>
    public abstract class ArduinoSerialPortDevice : SerialPortDevice
    {
        /// <summary>
        /// Error code when the device can not prove that it is a Arduino SerialPort device.
        /// </summary>
        public const long ERR_ID_CHECKING = -400;
        /// <summary>
        /// Error code when the device do not answer correctly to a message requesting to prove that it is a Arduino SerialPort device.
        /// </summary>
        public const long ERR_BAD_ANSWER = -402;

        

        private string _strVersionDevice;

        /// <summary>
        /// Create a new instance of an Arduino SerialPort device.
        /// </summary>
        [Obsolete("Use constructor with DeviceName argument instead !")]
        public ArduinoSerialPortDevice() : base() { }

        /// <summary>
        /// Creates a new instance of an Arduino SerialPort device with a specific device name.
        /// </summary>
        /// <param name="deviceName">Device name managed for exception</param>
        public ArduinoSerialPortDevice(string deviceName) : base(deviceName) { }

        /// <summary>
        /// Initializes common error codes associated to Arduino SerialPort devices.
        /// </summary>
        protected override void InitErrMsg()
        {
            // The base call creates a new message dictionary, so it must run before these entries
            // are added; otherwise the new dictionary would drop them.
            base.InitErrMsg();
            _dicErrMsg.Add(ERR_ID_CHECKING, "Le périphérique n'est pas un [" + _deviceNameForException + "]");
            _dicErrMsg.Add(ERR_BAD_ANSWER, string.Format("Le {0} a répondu un message inattendu", _deviceNameForException));
        }

        /// <summary>
        /// Checks if the replied message corresponds to the expected answer.
        /// </summary>
        /// <param name="msgReceived"></param>
        private void CheckDeviceID(string msgReceived)
        {
            // A null reply or a reply too short for the Substring ends in the general catch and is
            // reported as ERR_BAD_ANSWER.
            try
            {
                if (!msgReceived.Contains(_deviceNameForException))
                    throw CreateDeviceException(ERR_ID_CHECKING);

                // Everything after the device name plus one separator character is taken as the
                // version, so the name is expected at the start of the reply. For example, name
                // "X" and reply "X 1.2" give "1.2".
                _strVersionDevice = msgReceived.Substring(_deviceNameForException.Length + 1);
            }
            catch (DeviceException)
            {
                // Rethrown as is so the next catch does not rewrap ERR_ID_CHECKING as
                // ERR_BAD_ANSWER.
                throw;
            }
            catch (Exception excep)
            {
                throw CreateDeviceException(ERR_BAD_ANSWER, excep);
            }
        }

        /// <summary>
        /// After having the COM port used by the Arduino SerialPort device is opened, sends a identification query.
        /// Check the identification.
        /// </summary>
        public override void Init()
        {
            // The base Init builds the error messages and opens the port, and the identification
            // query below needs both.
            base.Init();

            // Send a ID query.
            string strInfo = this.PortQuery("?\n");

            // Remove the end cariage and take OF of the line feed.
            strInfo = strInfo.Replace("\r\n", "");

            // Check the answer.
            CheckDeviceID(strInfo);
        }
        
        /// <summary>
        /// Null until Init has validated an identification reply.
        /// </summary>
        public string DeviceVersion
        {
            get { return _strVersionDevice; }
        }



    }
}
