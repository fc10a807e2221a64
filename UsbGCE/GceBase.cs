/*
 * Drives a serial relay card: relays are switched by writing short text orders, and their states
 * are read back by sending a query and scanning the reply for a fixed frame. SetState and
 * GetStates share one lock, so an order and a query never interleave on the port. Subclasses set
 * the relay count in their constructor, and the frame size and every index check depend on it.
 */
using System;
using System.Threading;
using System.IO.Ports;

namespace BrireNex.UsbGCE
{
    /// <summary>
    /// Base class for GCE cards
    /// </summary>
    public abstract class GceBase : SerialPortDevice, IRelayBoard
    {
        /// <summary>
        /// Negative codes, given French messages in InitErrMsg and raised through
        /// CreateDeviceException.
        /// </summary>
        public const Int64 ERR_INVALID_ARGS = -100L;
        public const Int64 ERR_COM_QUERY = -210L;
        public const Int64 ERR_WAIT_TIMEOUT = -211L;
        public const Int64 ERR_QUERY_TIMEOUT = -212L;

        /// <summary>initiale la table des messages d'erreur</summary>
        protected override void InitErrMsg()
        {
            base.InitErrMsg();
            _dicErrMsg.Add(ERR_INVALID_ARGS, "Méthode appelée avec des arguments non valide");
            _dicErrMsg.Add(ERR_WAIT_TIMEOUT, "La carte ne répond pas.");
            _dicErrMsg.Add(ERR_COM_QUERY, "Erreur lors d'une interrogation sur le port <<COM>>");
            _dicErrMsg.Add(ERR_QUERY_TIMEOUT, "La carte n'a pas renvoyé le message attendu");
        }


        private object _lockBoard;
        /// <summary>
        /// Longest wait in milliseconds for a reply to start arriving; 1000 unless changed through
        /// SetSerialPortParam.
        /// </summary>
        private Int64 _lWaitMsgTimeOut;

        public GceBase(string deviceName)
            : base(deviceName)
        {
            _lockBoard = new object();
            _lWaitMsgTimeOut = 1000;
        }


        /// <summary>
        /// Returns NO_ERROR with the raw reply, or ERR_WAIT_TIMEOUT with bAnswer null; a port
        /// failure throws an ERR_COM_QUERY exception instead.
        /// </summary>
        private long PortQueryGce(string strCmd, out byte[] bAnswer)
        {
            try
            {
                bAnswer = null;
                PortWrite(strCmd);

                bool bRetVal = false;

                System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                watch.Start();

                do
                {
                    Thread.Sleep(10);
                    // Waits until more than four bytes per relay are buffered, e.g. more than 8
                    // bytes for a two-relay card.
                    if (_serialPort.BytesToRead > (NumberOfRelay * 4))
                    {
                        bRetVal = true;
                    }
                }
                while (!bRetVal && watch.ElapsedMilliseconds < _lWaitMsgTimeOut);

                if (bRetVal)
                {
                    // Extra pause lets the trailing bytes of the reply arrive before the buffer is
                    // read in one go.
                    Thread.Sleep(50);
                    bAnswer = PortReadBytes();
                }
                else
                {
                    return ERR_WAIT_TIMEOUT; // timeOut	
                }

            }
            catch (Exception excep)
            {
                throw CreateDeviceException(ERR_COM_QUERY, excep);
            }

            return NO_ERROR;
        }

        /// <summary>
        ///  Definit,en plus, le temps maxi d'attente de la reponse sur le port serie
        /// </summary>
        /// <param name="strPortName"></param>
        /// <param name="lWaitTimeOut">Temps maxi d'attente de la reponse (ms)</param>
        public void SetSerialPortParam(string strPortName, Int64 lWaitTimeOut)
        {
            PortName = strPortName;
            _lWaitMsgTimeOut = lWaitTimeOut;
            InitErrMsg();
        }

        public void SetSerialPortParam(string strPortName)
        {
            this.SetSerialPortParam(strPortName, _lWaitMsgTimeOut);
        }

        public override void Init()
        {
            // Fixed link settings of 9600 baud, 8 data bits, no parity and one stop bit, with 500
            // ms timeouts, all set before base.Init runs.
            _serialPort.BaudRate = 9600;
            _serialPort.StopBits = StopBits.One;
            _serialPort.Parity = Parity.None;
            _serialPort.DataBits = 8;
            _serialPort.ReadTimeout = 500;
            _serialPort.WriteTimeout = 500;
            base.Init();
        }

        public void SetState(int iRelay, Boolean bState)
        {
            Monitor.Enter(_lockBoard);
            try
            {
                // Relay indices are zero-based; -1 is the only out-of-range value accepted, and it
                // means every relay.
                if ((iRelay < -1) || (iRelay >= NumberOfRelay))
                    throw CreateDeviceException(ERR_INVALID_ARGS, null);

                string strOrder;
                if (iRelay == -1)
                {
                    for (int i = 0; i < NumberOfRelay; i++)
                    {
                        // Wire numbering is one-based and the state is sent as 0 or 1, so turning
                        // index 0 on sends S11.
                        strOrder = String.Format("S{0}{1}", i + 1, Convert.ToInt32(bState));
                        PortWrite(strOrder);
                    }
                }
                else
                {
                    strOrder = String.Format("S{0}{1}", iRelay + 1, Convert.ToInt32(bState));
                    PortWrite(strOrder);
                }

            }
            finally
            {
                Monitor.Exit(_lockBoard);
            }
        }


        public Boolean[] GetStates()
        {
            Monitor.Enter(_lockBoard);
            try
            {
                bool[] bRetValue = new bool[NumberOfRelay];
                byte[] bAnswer;
                int i;
                bool bFind;

                System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();
                watch.Start();
                // Repeats the whole query for up to 2000 ms, because a reply may hold noise or
                // only part of a frame.
                do
                {
                    bFind = false;

                    i = 0;
                    if (PortQueryGce("?", out bAnswer) == NO_ERROR)
                    {// On recherche la reponse dans la chaine recue
                        while ((i < bAnswer.Length) && !bFind)
                        {
                            // A frame starts with s then 1, with 2 five bytes further on; the
                            // length test keeps the last state byte, at i + 4*N - 2, inside the
                            // reply.
                            if ((bAnswer[i] == 's') && (i + (NumberOfRelay * 4) - 2 < bAnswer.Length) && (bAnswer[i + 1] == '1') && (bAnswer[i + 5] == '2'))
                                bFind = true;
                            if (!bFind) i++;
                        }

                    }
                } while (!bFind && watch.ElapsedMilliseconds < 2000);

                if (!bFind)
                    throw CreateDeviceException(ERR_QUERY_TIMEOUT, null);

                for (int iRelay = 0; iRelay < NumberOfRelay; iRelay++)
                    bRetValue[iRelay] = Convert.ToBoolean(bAnswer[i + 2 + (iRelay * 4)] - '0');
                return bRetValue;
            }
            finally
            {
                Monitor.Exit(_lockBoard);
            }
        }

        public Boolean GetState(int iRelay)
        {
            // Runs a full status query on every call; an out-of-range index throws from the array
            // access, not as ERR_INVALID_ARGS.
            return GetStates()[iRelay];
        }

        #region Proprietes

        /// <summary>
        /// Set by each card's constructor; it drives the argument checks, the wait threshold and
        /// the frame parsing.
        /// </summary>
        protected int NumberOfRelay { get; set; }
        #endregion
    }
}
