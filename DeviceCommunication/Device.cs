using System;
using System.Collections.Generic;

namespace BrireNex
{
    public abstract class Device
    {

        /// <summary>
        /// Zero is answered by GetErrMsgFor before the dictionary is read, so an entry under key 0
        /// in _dicErrMsg is never returned.
        /// </summary>
        public const long NO_ERROR = 0;

        public const string STR_ERR_NO_MSG_DEFINED = "Les messages d'erreur n'ont pas été définis";
        /// <summary>
        /// The {0} placeholder receives the code, e.g. 42 gives "Code d'erreur non défini [42]".
        /// </summary>
        public const string STR_ERR_ERR_CODE_UNDEFINED = "Code d'erreur non défini [{0}]";

        /// <summary>
        /// Provides a dictionnary of all errors managed by the device.
        /// Key is an unique code, value is the description of the error.
        /// </summary>
        protected Dictionary<long, string> _dicErrMsg;

        protected string _deviceNameForException;

        /// <summary>
        /// Initializes the device.
        /// The initialisation can lead to exception if the initialisation goes wrong.
        /// </summary>
        public abstract void Init();
        
        /// <summary>
        /// Closes the device, for example, closes the port used for the communcation.
        /// The closing of the device can lead to exception.
        /// </summary>
        public abstract void Close();


        protected Device()
        {
            // Fallback name copied into every DeviceException built by CreateDeviceException.
            _deviceNameForException = "Appareil indéfini";
        }

        protected Device(string deviceName)
        {
            _deviceNameForException = deviceName;
        }

        /// <summary>
        /// Returns the message associated with a error code.
        /// </summary>
        /// <param name="lErrCode">error code</param>
        /// <returns>error code description</returns>
        public virtual string GetErrMsgFor(long lErrCode)
        {
            if (lErrCode == NO_ERROR)
                return "Aucune erreur";
            
            // A device that never fills _dicErrMsg still gets a message instead of a
            // NullReferenceException.
            if (_dicErrMsg == null)
                return STR_ERR_NO_MSG_DEFINED;

            if (_dicErrMsg.ContainsKey(lErrCode))
                return _dicErrMsg[lErrCode];

            return string.Format(STR_ERR_ERR_CODE_UNDEFINED, lErrCode);
        }

        /// <summary>
        /// Only builds the exception; the caller decides whether to throw it. The message goes
        /// through the virtual GetErrMsgFor, so subclass overrides apply.
        /// </summary>
        protected DeviceException CreateDeviceException(long lErrCode, Exception innerException = null)
        {
            DeviceException devException;

            if (innerException == null)
                devException = new DeviceException(lErrCode, GetErrMsgFor(lErrCode));
            else
                devException = new DeviceException(lErrCode, GetErrMsgFor(lErrCode), innerException);

            // Set after construction because the DeviceException constructors take no device name.
            devException.DeviceName = _deviceNameForException;

            return devException;
        }
    }

    /// <summary>
    /// Exception that pop up for devices
    /// </summary>
    public class DeviceException : Exception
    {
        public long ErrorCode
        {
            get;
            set;
        }

        public string DeviceName
        {
            get;
            set;
        }

        public DeviceException(long lErrCode, string strMessage)
            : base(strMessage)
        {
            this.ErrorCode = lErrCode;
        }

        public DeviceException(long lErrCode, string strMessage, Exception innerExcep)
            : base(strMessage, innerExcep)
        {
            this.ErrorCode = lErrCode;
        }


    }


    public class DeviceExceptionEventArgs : EventArgs
    {
        public DeviceException DeviceException;

        public DeviceExceptionEventArgs(DeviceException excep)
        {
            DeviceException = excep;
        }
    }
}
