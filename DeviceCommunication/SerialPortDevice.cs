using System;
using System.Collections.Generic;
using System.Linq;

using System.IO.Ports;

using System.Threading;

using System.Diagnostics;



namespace BrireNex
{
    /// <summary>
    /// This abstract class provide a serial communication services with intelligent functions.
    /// Derived from Device.
    /// Do not open or close the port automatically when a function communicates with the device !
    /// </summary>
    public abstract class SerialPortDevice : Device
    {
        /// <summary>
        /// Placeholder in error messages. GetErrMsgFor replaces it with the current port name.
        /// </summary>
        protected const string CHAR_INSERT_SERIAL_PORT_NAME = "<<COM>>";

        /// <summary>
        /// The access to the serial is failed.
        /// Internal error.
        /// </summary>
        public const long ERR_COM_OPEN = -200;
        public const long ERR_COM_CLOSE = -201;
        public const long ERR_COM_WRITE = -202;
        public const long ERR_COM_READ = -203;

        /// <summary>
        /// When reading and the expected answer was not recieved on time.
        /// </summary>
        public const long ERR_COM_READ_TIME_OUT = -204;

        /// <summary>
        /// When an error occurs when a message is read.
        /// </summary>
        public const long ERR_COM_READ_MESSAGE = -205;

        public const long ERR_COM_QUERY_TIME_OUT = -206;

        /// <summary>
        /// when an error occurs while the query process.
        /// </summary>
        public const long ERR_COM_QUERY_ERROR = -207;

        protected SerialPort _serialPort;

        protected SerialPortDevice()
            : base()
        {
            _serialPort = new SerialPort();
            // Values are in milliseconds. A query waits up to 1000 ms for the first byte, then 300
            // ms for the rest of the reply.
            this.QueryTimeOut = 1000;
            this.QueryEndMessageSleep = 300;

        }

        /// <summary>
        /// Chains to the parameterless constructor, so the port and the query defaults exist before
        /// the name is stored.
        /// </summary>
        protected SerialPortDevice(string deviceName)
            : this()
        {
            _deviceNameForException = deviceName;
        }

        /// <summary>
        /// Initializes common error codes associated to serial port devices.
        /// </summary>
        protected virtual void InitErrMsg()
        {
            // A fresh dictionary on each call lets Init run again without Add throwing on
            // duplicate keys. Overrides must call this first and add their own codes after it.
            _dicErrMsg = new Dictionary<long, string>();

            this._dicErrMsg.Add(ERR_COM_CLOSE, "Erreur lors de la fermeture du port " + CHAR_INSERT_SERIAL_PORT_NAME);

            this._dicErrMsg.Add(ERR_COM_OPEN, "Impossible d'ouvrir le port " + CHAR_INSERT_SERIAL_PORT_NAME);

            this._dicErrMsg.Add(ERR_COM_READ, "Erreur de lecture sur le port " + CHAR_INSERT_SERIAL_PORT_NAME);

            this._dicErrMsg.Add(ERR_COM_WRITE, "Erreur d'écriture sur le port " + CHAR_INSERT_SERIAL_PORT_NAME);

            this._dicErrMsg.Add(ERR_COM_READ_TIME_OUT, "Temps d'attente dépassé");

            this._dicErrMsg.Add(ERR_COM_READ_MESSAGE, "Erreur de lecture d'un message sur le port " + CHAR_INSERT_SERIAL_PORT_NAME);

            this._dicErrMsg.Add(ERR_COM_QUERY_TIME_OUT, "Temps d'attente dépassé sur le port" + CHAR_INSERT_SERIAL_PORT_NAME);

            this._dicErrMsg.Add(ERR_COM_QUERY_ERROR, "Erreur requête sur le port " + CHAR_INSERT_SERIAL_PORT_NAME);
        
        
        
        }


        /// <summary>
        /// Raise the ReceptionError event.
        /// </summary>
        /// <param name="excep"></param>
        protected void RaiseReceptionErrorEvent(DeviceException excep)
        {
            // The null check covers the case where no handler is subscribed.
            if (ReceptionError != null)
                ReceptionError(this, new DeviceExceptionEventArgs(excep));

        }

        /// <summary>
        /// Returns de message associated to a error code.
        /// </summary>
        /// <param name="lErrCode">error code</param>
        /// <returns>Message description</returns>
        public override string GetErrMsgFor(long lErrCode)
        {
            // The port name is substituted when the message is read, not when it is registered, so
            // it reflects any later PortName change. For example, with port "COM3" the open error
            // reads "Impossible d'ouvrir le port COM3".
            string strRes = base.GetErrMsgFor(lErrCode);

            if (strRes.Contains(CHAR_INSERT_SERIAL_PORT_NAME))
                strRes = strRes.Replace(CHAR_INSERT_SERIAL_PORT_NAME, this.PortName);

            return strRes;
        }

        #region Méthodes principales de gestion des COM

        /// <summary>
        /// Opens the Port.
        /// No reception so far
        /// Pass from Disconnected state to Connected state
        /// </summary>
        protected void PortOpen()
        {
            // Any failure, including an already open or missing port, becomes ERR_COM_OPEN with
            // the original as inner exception.
            try
            {
                _serialPort.Open();
            }
            catch (Exception excep)
            {
                throw CreateDeviceException(ERR_COM_OPEN, excep);
            }
        }

        /// <summary>
        /// Closes the port.
        /// No reception output.
        /// Pass from Connected state to disconnected state
        /// </summary>
        protected void PortClose()
        {

            try
            {
                _serialPort.Close();
            }
            catch (Exception excep)
            {
                throw CreateDeviceException(ERR_COM_CLOSE, excep);
            }

        }


        /// <summary>
        /// Writes a message on the serial port.
        /// </summary>
        /// <param name="strMsg">string message to send</param>
        protected void PortWrite(string strMsg)
        {
            try
            {
                _serialPort.Write(strMsg);
            }
            catch (Exception excep)
            {
                throw CreateDeviceException(ERR_COM_WRITE, excep);
            }
        }

        /// <summary>
        /// SerialPort.Write has no single-byte overload, so the byte goes through a one-element
        /// array.
        /// </summary>
        protected void PortWrite(byte bMsg)
        {
            try
            {
                byte[] arr = new byte[1];
                arr[0] = bMsg;
                _serialPort.Write(arr, 0, 1);
            }
            catch (Exception excep)
            {
                throw CreateDeviceException(ERR_COM_WRITE, excep);
            }
        }

        protected void PortWrite(byte[] bytes)
        {
            try
            {
                _serialPort.Write(bytes, 0, bytes.Length);
            }
            catch (Exception excep)
            {
                throw CreateDeviceException(ERR_COM_WRITE, excep);
            }
        }


        protected byte[] PortReadBytes()
        {
            try
            {
                // Snapshot of the pending count. Bytes arriving after it stay for the next read,
                // and with nothing pending an empty array is returned.
                int lenght = _serialPort.BytesToRead;
                byte[] buff = new byte[lenght];
                _serialPort.Read(buff, 0, lenght);
                return buff;
            }
            catch (Exception excep)
            {
                throw CreateDeviceException(ERR_COM_READ, excep);
            }
        }

        /// <summary>
        /// Reads the available string on the serial port
        /// </summary>
        protected string PortRead()
        {
            try
            {
                // Returns only what is already buffered, possibly an empty string. It never waits.
                return _serialPort.ReadExisting();
            }
            catch (Exception excep)
            {
                throw CreateDeviceException(ERR_COM_READ, excep);
            }
        }


        /// <summary>
        /// Reads the incoming message on the serial port.
        /// </summary>
        /// <returns>The received message.</returns>
        protected virtual string PortReadWithTimeout(int timeout)
        {
            try
            {
                // Polls every 10 ms. cumul counts only sleep time, so the real wait can exceed
                // timeout. A timeout of 1000 allows about 100 polls.
                int cumul = 0;

                //Wait for the the reception of the beginning of the message.
                while (this._serialPort.BytesToRead == 0 && cumul < timeout)
                {
                    System.Threading.Thread.Sleep(10);
                    cumul += 10;
                }

                // This exception is caught by the general catch below, so a timeout is reported as
                // ERR_COM_READ_MESSAGE wrapping another ERR_COM_READ_MESSAGE.
                if (this._serialPort.BytesToRead == 0)
                    throw CreateDeviceException(ERR_COM_READ_MESSAGE);

                // Wait for the end of the message reception !
                int cnt1;
                // Repeats until the pending count is unchanged across one 10 ms pause. A device
                // that keeps sending keeps this loop running, with no timeout.
                do
                {
                    cnt1 = _serialPort.BytesToRead;
                    System.Threading.Thread.Sleep(10);
                }
                while (cnt1 != _serialPort.BytesToRead);

                return PortRead();
            }
            catch (Exception excep)
            {
                throw CreateDeviceException(ERR_COM_READ_MESSAGE, excep);
            }
        }

        protected string PortQuery(string strCmd)
        {
            return PortQuery(strCmd, QueryTimeOut);
        }

        protected virtual string PortQuery(string strCmd, long iTimeOut)
        {
            try
            {
                // Drops stale input, so the reply read below is only what arrived after this
                // command.
                _serialPort.DiscardInBuffer();

                // First send strCmd
                PortWrite(strCmd);

                bool bReceved = false;

                // Start a StopWatch for measuring the time to answer
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // While a message was not received and the time is not out, wait a read incomin message.
                do
                {
                    // Stopwatch time, unlike the sleep counter in PortReadWithTimeout, includes
                    // the time spent in each poll.
                    if (_serialPort.BytesToRead > 0)
                        bReceved = true;
                    else
                        Thread.Sleep(10);
                }
                while ((!bReceved) && (sw.ElapsedMilliseconds < iTimeOut));

                if (bReceved)
                {
                    // Wait the end of the message while it is being received !
                    Thread.Sleep(this.QueryEndMessageSleep);
                    return PortRead();
                }
                else
                    throw CreateDeviceException(ERR_COM_QUERY_TIME_OUT);

            }
            catch (DeviceException excep) when (excep.ErrorCode == ERR_COM_QUERY_TIME_OUT)
            {
                throw;
            }
            catch (Exception excep)
            {
                throw CreateDeviceException(ERR_COM_QUERY_ERROR, excep);
            }
        }
        
        /// <summary>
        /// Reads the incoming message on the serial port.
        /// </summary>
        /// <param name="strMsg">string readedMessage</param>
        /// <param name="lTimeOut">time limite in ms </param>
        /// <returns>NOERROR or ERROR_COM_READ_TIME_OUT or ERROR_COM_READ</returns>
        [Obsolete("Use PortRead() instead ! PortRead() can be overrode")]
        protected long PortRead(out string strMsg, long lTimeOut, int iTimeWaitEndMsg)
        {
            // strMsg stays empty on every error return.
            strMsg = "";
            try
            {

                bool bReceved = false;

                // Start a StopWatch for measuring the time to answer
                Stopwatch sw = new Stopwatch();
                sw.Start();

                // While a message was not received and the time is not out, wait a read incomin message.
                while ((!bReceved) && (sw.ElapsedMilliseconds < lTimeOut))
                {
                    if (_serialPort.BytesToRead > 0)
                        bReceved = true;
                    else
                        Thread.Sleep(10);
                }

                // Wait the end of the message while it is being received !
                System.Threading.Thread.Sleep(iTimeWaitEndMsg);



                if (bReceved)
                    strMsg = this._serialPort.ReadExisting();
                else
                {
                    return ERR_COM_READ_TIME_OUT;
                }
            }
            catch (Exception)
            {
                return ERR_COM_READ;
            }

            return NO_ERROR;

        }

        [Obsolete("Use PortRead() instead ! PortRead() can be overrode")]
        protected long PortRead(out string strMsg, long lTimeOut)
        {
            // 300 ms matches the default QueryEndMessageSleep.
            return PortRead(out strMsg, lTimeOut, 300);
        }


        #endregion

        /// <summary>
        /// Initializes the error messages and open the serial port.
        /// If the com port could not be opened, a exception is raised.
        /// </summary>
        public override void Init()
        {
            // Messages are built before the port opens, so an open failure can already be
            // formatted.
            this.InitErrMsg();
            this.PortOpen();
        }

        /// <summary>
        /// Closes the serial port.
        /// If the port could not be closed, a exception is raised.
        /// </summary>
        public override void Close()
        {
            this.PortClose();
        }


        public int QueryTimeOut { get; set; }
        public int QueryEndMessageSleep { get; set; }

        public string PortName
        {
            get { return this._serialPort.PortName; }
            // A name change is ignored while the port is open or when the value is an empty
            // string.
            set { if (!_serialPort.IsOpen && value != "") _serialPort.PortName = value; }
        }

        public bool IsSerialPortOpen
        {
            get { return _serialPort.IsOpen; }
        }


        public event EventHandler<DeviceExceptionEventArgs> ReceptionError;


    }
}
