/*
 * Drives a SPROG command station over a serial port with short text commands, and reports results
 * as long error codes, where NO_ERROR means success; ThrowException can turn any code into a
 * DeviceException with its registered message. InitSprog must run first: it configures the port,
 * runs the base initialization, checks the identification answer and makes sure the mode's
 * CalcError bit is set. Queries go through the private PortQuery, which strips prompts and line
 * breaks and maps error markers and timeouts to codes; commands without a reply go through
 * PortWrite. The last known SprogMode is cached and feeds the speed-step offset, while the last
 * direction and per-address function states are kept so speed zero, emergency stop and function
 * packets can be rebuilt from memory. Most commands serialize on one shared lock object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace BrireNex.Sprog
{
    /// <summary>
    /// The error codes below are negative, and each one gets a French message in InitErrMsg.
    /// </summary>
    public class SprogDevice : SerialPortDevice
    {
        /// <summary>
        /// ERR_COM_QUERY
        /// </summary>
        public const long ERR_COM_QUERY = -210;
        /// <summary>
        /// ERR_WAIT_TIMEOUT
        /// </summary>
        public const long ERR_WAIT_TIMEOUT = -211;
        /// <summary>
        /// ERR_HD_INIT
        /// </summary>
        public const long ERR_HD_INIT = -400;
        /// <summary>
        /// ERR_HD_ANS_OVERLOAD_CURRENT
        /// </summary>
        public const long ERR_HD_ANS_OVERLOAD_CURRENT = -401;
        /// <summary>
        /// ERR_HD_ANS_ERROR
        /// </summary>
        public const long ERR_HD_ANS_ERROR = -402;
        /// <summary>
        /// ERR_HD_ANS_NO_ACK
        /// </summary>
        public const long ERR_HD_ANS_NO_ACK = -403;
        /// <summary>
        /// ERR_HD_GET_CV_INVALID_ANSWER
        /// </summary>
        public const long ERR_HD_GET_CV_INVALID_ANSWER = -404;
        /// <summary>
        /// ERR_HD_GET_TEST_BENCH_ADDRESS_INVALID_ANSWER
        /// </summary>
        public const long ERR_HD_GET_TEST_BENCH_ADDRESS_INVALID_ANSWER = -405;
        /// <summary>
        /// ERR_HD_GET_TEST_BENCH_OUTPUT_CURRENT_LIMIT_INVALID_ANSWER
        /// </summary>
        public const long ERR_HD_GET_TEST_BENCH_OUTPUT_CURRENT_LIMIT_INVALID_ANSWER = -406;
        /// <summary>
        /// ERR_HD_ACCESSORY_ADDRESS_TOO_HIGH
        /// </summary>
        public const long ERR_HD_ACCESSORY_ADDRESS_TOO_HIGH = -407;

        /// <summary>
        /// Text that must appear in the identification answer; it is also passed to the base
        /// constructor.
        /// </summary>
        public const string DEVICE_ID_CHECKING = "SPROG";

        /// <summary>
        /// Serializes command and answer exchanges across threads; Monitor locks are re-entrant, so
        /// GetMode can still be reached from inside another locked method through
        /// GetLastModeApplied.
        /// </summary>
        private object _lockSprogDevice;
        /// <summary>
        /// Timeout used only for CV reads: 3000 by default, against a QueryTimeOut of 1000; exposed
        /// as ReadCvQueryTimeOut.
        /// </summary>
        private int _iWaitCvAnswerTimeOut;
        /// <summary>
        /// Identification answer kept for DeviceIdentification; it is empty until InitSprog queries
        /// the device.
        /// </summary>
        private string _strDeviceIdentification;
        /// <summary>
        /// Cache of the mode last read from or sent to the device; while it is null,
        /// GetLastModeApplied queries the device instead.
        /// </summary>
        private SprogMode _lastModeApplied;
        /// <summary>
        /// Direction of the last nonzero speed, starting as Forward; a speed of zero and the
        /// emergency stop reuse it.
        /// </summary>
        private SpeedDirection _eCurrentSpeedDirection;
        /// <summary>
        /// Per decoder address, the last requested on/off state of F0 to F28, indexed by function
        /// number; a function packet carries a whole group, so the other members of the group are
        /// resent from this memory.
        /// </summary>
        private Dictionary<int, bool[]> _fctStatusByAddresses;

        /// <summary>
        /// Constructor
        /// </summary>
        public SprogDevice()
            : base(DEVICE_ID_CHECKING)
        {
            _iWaitCvAnswerTimeOut = 3000;
            // Base-class timeout for queries that pass none of their own.
            QueryTimeOut = 1000;
            QueryEndMessageSleep = 300;
            _lockSprogDevice = new object();
            _strDeviceIdentification = "";
            _lastModeApplied = null;
            _eCurrentSpeedDirection = SpeedDirection.Forward;
            _fctStatusByAddresses = new Dictionary<int, bool[]>();
        }

        /// <summary>
        /// Extends the base message table; Dictionary.Add throws if the base already registered any
        /// of these codes, so new codes must not collide with the base ones.
        /// </summary>
        protected override void InitErrMsg()
        {
            base.InitErrMsg();
            _dicErrMsg.Add(ERR_COM_QUERY, "Erreur lors d'une interrogation sur le port <<COM>>");
            _dicErrMsg.Add(ERR_WAIT_TIMEOUT, "Le SPROG ne répond pas (<<COM>>)");
            _dicErrMsg.Add(ERR_HD_INIT, "Erreur d'initialisation. L'appareil connecté n'a pas été reconnu.");
            _dicErrMsg.Add(ERR_HD_ANS_OVERLOAD_CURRENT, "Surcharge de courant !");
            _dicErrMsg.Add(ERR_HD_ANS_ERROR, "Erreur retournée par le Sprog !");
            _dicErrMsg.Add(ERR_HD_ANS_NO_ACK, "La locomotive ne répond pas");
            _dicErrMsg.Add(ERR_HD_GET_CV_INVALID_ANSWER, "Valeur de CV reçue mais non valide");
            _dicErrMsg.Add(ERR_HD_GET_TEST_BENCH_ADDRESS_INVALID_ANSWER, "Réception d'une adresse non valide");
            _dicErrMsg.Add(ERR_HD_GET_TEST_BENCH_OUTPUT_CURRENT_LIMIT_INVALID_ANSWER, "Réception d'une valeur de courant limite non valide");
            _dicErrMsg.Add(ERR_HD_ACCESSORY_ADDRESS_TOO_HIGH, "Adresse d'accessoire non valide (max 511)");
        }

        /// <summary>
        /// Vérifie la chaîne en entrée pour en vérifier le code erreur.
        /// Retourne 0 si pas d'erreur.
        /// </summary>
        private long CheckErrorAck(string strAns)
        {
            // Markers are checked in this order, so a reply holding both an overload and an error
            // marker reports the overload; each marker may sit anywhere in the text.
            if (strAns.Contains("!O"))
                return ERR_HD_ANS_OVERLOAD_CURRENT;
            if (strAns.Contains("!E"))
                return ERR_HD_ANS_ERROR;
            if (strAns.Contains("No Ack"))
                return ERR_HD_ANS_NO_ACK;
            return NO_ERROR;
        }

        /// <summary>
        /// Permet de nettoyer les messages des réponses des requêtes à l'appareil.
        /// </summary>
        private string CleanAnswersMessage(string strAns)
        {
            // Removes every CRLF pair and every "P>" prompt wherever they occur, e.g. "h2A\r\nP>"
            // becomes "h2A"; a lone \r or \n is left in place.
            strAns = strAns.Replace("\r\n", "");
            strAns = strAns.Replace("P>", "");
            return strAns;
        }

        /// <summary>
        /// Récupère le dernier mode sprog connu
        /// </summary>
        private long GetLastModeApplied(out SprogMode sprogMode)
        {
            // A cached mode avoids a serial round trip; when the cache is empty, GetMode reads the
            // device and fills it.
            if (_lastModeApplied != null)
            {
                sprogMode = _lastModeApplied;
                return NO_ERROR;
            }
            return GetMode(out sprogMode);
        }

        /// <summary>
        /// Permet de stocker l'état d'une fonction pour une adresse donnée
        /// </summary>
        private void StoreFunctionStatus(int address, int function, bool value)
        {
            // A new address gets 29 entries, all false, for F0 to F28; function must lie in 0..28,
            // or the array index throws.
            if (!_fctStatusByAddresses.ContainsKey(address))
                _fctStatusByAddresses.Add(address, new bool[29]);

            _fctStatusByAddresses[address][function] = value;
        }

        /// <summary>
        /// Calcul de l'offset de vitesse qu'applique le SPROG
        /// Si la vitesse est égale à 0, elle n'est pas modifiée.
        /// </summary>
        private long ApplySpeedOffset(int iRawSpeed, out int iSpeed)
        {
            iSpeed = 0;

            SprogMode actualSprogMode;
            long lResult = GetLastModeApplied(out actualSprogMode);
            if (lResult != NO_ERROR)
                return lResult;
            // The offset is 1 for 14 steps, 3 for 28 steps and 1 for 128 steps, summed if several
            // bits are set; in 28-step mode a raw 5 becomes 8 and a raw -5 becomes -8.
            int iSpeedOffset = ((Convert.ToInt32(actualSprogMode._09_Sp14) + (Convert.ToInt32(actualSprogMode._10_Sp28) * 3) + Convert.ToInt32(actualSprogMode._11_Sp128)));
            // The offset moves the value away from zero, keeping its sign, and zero is left at
            // zero.
            if (iRawSpeed > 0)
                iSpeed = iRawSpeed + iSpeedOffset;
            else if (iRawSpeed < 0)
                iSpeed = iRawSpeed - iSpeedOffset;
            else
                iSpeed = 0;
            return NO_ERROR;
        }

        /// <summary>
        /// Permet de construire une commande pour L'accessoire 
        /// </summary>
        private string BuildOutputCommand(List<byte> listBytes)
        {
            // Produces e.g. "O 03 90 \r" for the bytes 0x03 and 0x90: each byte as two lowercase
            // hex digits followed by a space, then a carriage return.
            string sCommand = "O ";

            foreach (byte b in listBytes)
            {
                sCommand += String.Format("{0:x2} ", b);
            }

            sCommand += "\r";

            return sCommand;
        }

        /// <summary>
        /// Conversion de 1 ou 2 octets en liste de byte pour écriture sur le port.
        /// </summary>
        private List<byte> ConvertToListBytes(BitArray byte1, BitArray byte2)
        {
            List<byte> listResult = new List<byte>();

            byte[] byteTempTable = new byte[1];
            // BitArray.CopyTo packs index 0 into the least significant bit, so index 7 becomes the
            // 0x80 bit of the byte.
            byte1.CopyTo(byteTempTable, 0);
            listResult.Add(byteTempTable[0]);

            // A null byte2 yields a one-byte list.
            if (byte2 != null)
            {
                byteTempTable = new byte[1];
                byte2.CopyTo(byteTempTable, 0);
                listResult.Add(byteTempTable[0]);
            }
            return listResult;
        }

        /// <summary>
        /// Création d'un tableau de bits à partir d'un bytes
        /// </summary>
        private BitArray CreateBitArrayFromByte(byte b)
        {
            // Index 0 of the result is the byte's least significant bit.
            return new BitArray(new byte[] { b });
        }

        /// <summary>
        /// Demande / réponse sur le port avec le timeout par défaut
        /// </summary>
        private long PortQuery(string strCmd, out string strAns)
        {
            // Uses the base QueryTimeOut, which the constructor sets to 1000.
            return PortQuery(strCmd, out strAns, QueryTimeOut);
        }

        /// <summary>
        /// Demande / réponse sur le port
        /// </summary>
        private long PortQuery(string strCmd, out string strAns, long iTimeOut)
        {
            try
            {
                // strAns is assigned on every path: it is empty on a timeout or port error, and it
                // holds the cleaned text when an error marker is found, so callers can read it
                // alongside the code.
                strAns = base.PortQuery(strCmd, iTimeOut);

                strAns = CleanAnswersMessage(strAns);

                return CheckErrorAck(strAns);

            }
            catch (DeviceException excep) when (excep.ErrorCode == ERR_COM_QUERY_TIME_OUT)
            {
                // Only the base timeout code becomes ERR_WAIT_TIMEOUT; any other exception,
                // including a DeviceException with another code, becomes ERR_COM_QUERY.
                strAns = "";
                return ERR_WAIT_TIMEOUT;
            }
            catch (Exception)
            {
                strAns = "";
                return ERR_COM_QUERY;
            }
        }

        /// <summary>
        /// Permet de gérer les erreurs au niveau des appels des fonctions de cette classe.
        /// Une levée d'exception est effectuée.
        /// </summary>
        public void ThrowException(long lErrCode)
        {
            // Always throws, and looks the message up through GetErrMsgFor, so codes added in
            // InitErrMsg get their French text.
            throw new DeviceException(lErrCode, GetErrMsgFor(lErrCode));
        }

        /// <summary>
        /// Accesseurs
        /// </summary>

        public int ReadCvQueryTimeOut
        {
            // A change affects only later ReadCV calls, including the follow-up read after an
            // empty reply.
            get { return _iWaitCvAnswerTimeOut; }
            set { _iWaitCvAnswerTimeOut = value; }
        }

        public string DeviceIdentification
        {
            get { return _strDeviceIdentification; }
        }




        /// <summary>
        /// Initialisation du SPROG sur le port <<port>> avec le dit BaudRate
        /// Renvoi un code d'erreur.
        /// </summary>
        public long InitSprog()
        {
            // Sets 9600 baud, 8 data bits, no parity and one stop bit, with 500 ms read and write
            // timeouts; these are set before Init runs.
            _serialPort.BaudRate = 9600;
            _serialPort.StopBits = System.IO.Ports.StopBits.One;
            _serialPort.Parity = System.IO.Ports.Parity.None;
            _serialPort.DataBits = 8;
            _serialPort.ReadTimeout = 500;
            _serialPort.WriteTimeout = 500;

            try
            {
                // A DeviceException from the base initialization comes back as its code instead of
                // propagating.
                Init();
            }
            catch (DeviceException e)
            {
                return e.ErrorCode;
            }

            // Initialisation des paramètres de base.
            long lrc = PortQuery("?\r", out _strDeviceIdentification);
            if (lrc != NO_ERROR)
                return lrc;

            _strDeviceIdentification = CleanAnswersMessage(_strDeviceIdentification);

            // Any identification text that lacks "SPROG" is rejected with ERR_HD_INIT.
            if (!_strDeviceIdentification.Contains(DEVICE_ID_CHECKING))
                return ERR_HD_INIT;

            // Lecture du mode
            SprogMode sprogMode;
            // Reading the mode also fills the mode cache used by the speed commands.
            lrc = GetMode(out sprogMode);
            if (lrc != NO_ERROR)
                return lrc;

            // Activation calcul d'erreur tans que pas activé
            if (!sprogMode._03_CalcError)
            {
                // The mode is written only when the bit is off, so a device already in this state
                // gets no M or W write.
                sprogMode._03_CalcError = true;
                lrc = SetMode(sprogMode);
                if (lrc != NO_ERROR)
                    return lrc;
            }

            return NO_ERROR;
        }

        /// <summary>
        /// Fermeture du SPROG
        /// </summary>
        public long CloseSprog()
        {
            try
            {
                // A DeviceException from Close becomes a return code; other exceptions propagate.
                Close();
            }
            catch (DeviceException e)
            {
                return e.ErrorCode;
            }

            return NO_ERROR;
        }

        /// <summary>
        /// Sends the mode as a decimal number with "M", then sends "W", without reading any reply;
        /// a default SprogMode, with only bit 10 set, goes out as "M 1024".
        /// </summary>
        public long SetMode(SprogMode mode)
        {
            lock (_lockSprogDevice)
            {
                string strCommand = string.Format("M {0}\r", mode.CalculateDecValue());

                // The cache is updated before either write, so it holds this mode even when a
                // write then fails; it keeps a reference to the caller's object, so later changes
                // to that object show up in the speed offsets.
                _lastModeApplied = mode;

                // Envoi de la valeur
                try
                {
                    PortWrite(strCommand);
                }
                catch (DeviceException e)
                {
                    return e.ErrorCode;
                }

                // Enregistrement
                strCommand = "W\r";
                try
                {
                    PortWrite(strCommand);
                }
                catch (DeviceException e)
                {
                    return e.ErrorCode;
                }



                return NO_ERROR;
            }
        }

        public long GetMode(out SprogMode mode)
        {
            lock (_lockSprogDevice)
            {
                mode = null;


                // Lecture du mode
                long lrc;
                string strValue;
                lrc = PortQuery("M\r", out strValue);
                if (lrc != NO_ERROR)
                    return lrc;

                // An answer of the form "M=h0400" leaves "0400", which is parsed as hex into bit
                // 10; SprogMode ignores text it cannot parse and keeps its default, so this method
                // still returns NO_ERROR.
                strValue = strValue.Replace("M=h", "");
                mode = new SprogMode(strValue);

                // on enregistre aussi le mode pour la gestion applicatrion souhaitée
                _lastModeApplied = mode;

                return NO_ERROR;
            }
        }

        public long SetCompatibilityModeZTC(bool bActivate)
        {
            lock (_lockSprogDevice)
            {

                // true is sent as "Z 1" and false as "Z 0"; no reply is read.
                string strValue = Convert.ToInt32(bActivate).ToString();

                // Envoi de la valeur
                try
                {
                    PortWrite(string.Format("Z {0}\r", strValue));
                }
                catch (DeviceException e)
                {
                    return e.ErrorCode;
                }

                return NO_ERROR;
            }
        }

        public long GetCompatibilityModeZTC(out bool bActivate)
        {
            lock (_lockSprogDevice)
            {
                bActivate = false;

                string strValue;
                long lrc = PortQuery("Z\r", out strValue);
                if (lrc != NO_ERROR)
                    return lrc;

                // The reply must parse as a decimal integer, and any nonzero value means the mode
                // is active.
                bActivate = Convert.ToBoolean(Convert.ToInt32(strValue));



                return NO_ERROR;
            }
        }

        /// <summary>
        /// Permet d'écrire une valeur sur un seul et unique CV.
        /// </summary>
        public long WriteCV(int iAddress, int iValue, bool bPagingMode)
        {
            lock (_lockSprogDevice)
            {
                string strCommand;

                // Paging mode uses "V" and direct mode uses "C"; in direct mode, address 29 with
                // value 6 sends "C 29 6".
                if (bPagingMode)
                    strCommand = "V";
                else
                    strCommand = "C";

                // On rajoute le nécessaire à la fin de la string.
                strCommand += " {0} {1}\r";
                strCommand = string.Format(strCommand, iAddress, iValue);

                // pas de vérifivation complémentaire.

                string strAns;
                // Only the error markers in the reply are checked, and the reply text is
                // discarded; the default query timeout applies here, not the CV read timeout.
                long lrc = PortQuery(strCommand, out strAns, QueryTimeOut);

                return lrc;
            }
        }

        /// <summary>
        /// Direct-mode write with the C command.
        /// </summary>
        public long WriteCV(int iAddress, int iValue)
        {
            return WriteCV(iAddress, iValue, false);
        }

        /// <summary>
        /// Lecture d'un CV. En cas de mode page, ne pas oublier d'utiliser le CV 31 et 32 en préalable.
        /// </summary>
        /// <param name="bPagingMode"> si vrai utilise la commande V au lieu ee C (mode page)</param>
        public long ReadCV(int iAddress, out int iValue, bool bPagingMode)
        {
            lock (_lockSprogDevice)
            {
                iValue = 0;
                long lrc;

                string strCommand;

                if (bPagingMode)
                    strCommand = "V";
                else
                    strCommand = "C";

                strCommand += " {0}\r";
                strCommand = string.Format(strCommand, iAddress);

                string strValue;
                // CV reads wait up to ReadCvQueryTimeOut instead of the default query timeout.
                lrc = PortQuery(strCommand, out strValue, _iWaitCvAnswerTimeOut);

                if (lrc == ERR_WAIT_TIMEOUT)
                {
                    // On l'exprime d'façon différente pour par définir l'erreur de
                    // timeout alors que l'on est en lecture
                    return ERR_HD_ANS_NO_ACK;
                }
                
                if (lrc != NO_ERROR)
                    return lrc;

                strValue = CleanAnswersMessage(strValue);
                // A reply "= h2A" becomes "h2A" once "=" and the spaces are removed.
                strValue = strValue.Replace("=", "");
                strValue = strValue.Replace(" ", "");

                // Certaines fois cela se passe en 2 étape lors d'indentification de sound.
                if (strValue.Length == 0)
                {
                    // Reads a follow-up reply with the same CV timeout; any failure here comes
                    // back as PortRead's own code, with no conversion to ERR_HD_ANS_NO_ACK.
                    lrc = PortRead(out strValue, _iWaitCvAnswerTimeOut);
                    if (lrc != NO_ERROR)
                        return lrc;

                    strValue = CleanAnswersMessage(strValue);
                }

                // On vérifier que de manière brute -> permet de vérifier que l'on est OK à notre réponse
                lrc = CheckErrorAck(strValue);
                if (lrc != NO_ERROR)
                    return lrc;

                // On enlève les espaces
                strValue = strValue.Replace(" ", "");
                // On convertit en valeur numérique
                try
                {
                    // Only leading 'h' characters are trimmed, and the rest must be pure hex:
                    // "h2A" gives 42, while anything else returns ERR_HD_GET_CV_INVALID_ANSWER and
                    // leaves iValue at 0.
                    strValue = strValue.TrimStart('h');
                    iValue = int.Parse(strValue, System.Globalization.NumberStyles.HexNumber);
                }
                catch (Exception)
                {
                    return ERR_HD_GET_CV_INVALID_ANSWER;
                }

                return NO_ERROR;
            }
        }

        public long ReadCV(int iAddress, out int iValue)
        {
            // Direct-mode read with the C command.
            return ReadCV(iAddress, out iValue, false);
        }

        public long GetSprogStatus(out SprogStatus status)
        {
            lock (_lockSprogDevice)
            {
                status = null;

                string strValue;
                long lrc = PortQuery("S\r", out strValue);
                if (lrc != NO_ERROR)
                    return lrc;

                // SprogStatus parses the reply itself; an empty reply, or one that does not split
                // into exactly four parts on 'h', leaves all readings at 0.
                status = new SprogStatus(strValue);


                return NO_ERROR;
            }
        }

        public long SetTestBenchTrackPower(bool bPowerON)
        {
            lock (_lockSprogDevice)
            {
                string strCommand;
                // Power on sends "+" and power off sends "-"; no reply is read.
                strCommand = bPowerON ? "+" : "-";
                strCommand += "\r";

                // Envoi de la valeur
                try
                {
                    PortWrite(strCommand);
                }
                catch (DeviceException e)
                {
                    return e.ErrorCode;
                }

                return NO_ERROR;
            }
        }

        public long SetTestBenchAddress(int iTrainAddress)
        {
            lock (_lockSprogDevice)
            {
                // Envoi de la valeur
                try
                {
                    // The address is sent in decimal, e.g. "A 3"; no reply is read.
                    PortWrite(string.Format("A {0}\r", iTrainAddress));
                }
                catch (DeviceException e)
                {
                    return e.ErrorCode;
                }

                return NO_ERROR;

            }
        }

        public long GetTestBenchAddress(out int iTrainAddress)
        {
            lock (_lockSprogDevice)
            {
                // -1 marks the absence of a valid address on every failure path.
                iTrainAddress = -1;

                // Interrogation
                string strValue;
                long lrc = PortQuery("A\r", out strValue);
                if (lrc != NO_ERROR)
                    return lrc;

                // A reply "= 3" becomes "3" and parses as 3; any other leftover text fails
                // TryParse.
                strValue = strValue.Replace("= ", "");
                if (!int.TryParse(strValue, out iTrainAddress))
                {
                    iTrainAddress = -1;
                    return ERR_HD_GET_TEST_BENCH_ADDRESS_INVALID_ANSWER;
                }

                return NO_ERROR;

            }
        }

        public long SetTestBenchSpeed(int iSpeedStep)
        {
            lock (_lockSprogDevice)
            {
                string strCommand;

                // Progammation du sens de la vitesse
                if (iSpeedStep > 0)
                {
                    strCommand = "> ";
                    _eCurrentSpeedDirection = SpeedDirection.Forward;
                }
                else if (iSpeedStep < 0)
                {
                    strCommand = "< ";
                    _eCurrentSpeedDirection = SpeedDirection.Reverse;
                }
                else if (_eCurrentSpeedDirection == SpeedDirection.Forward)
                    strCommand = "> ";
                else
                    strCommand = "< ";

                // In 28-step mode, -5 is offset to -8 and sent as "< 8"; a later 0 stays 0 and is
                // sent as "< 0", because the reverse direction is remembered.
                int iOffsetSpeed;
                long res = ApplySpeedOffset(iSpeedStep, out iOffsetSpeed);
                if (res != NO_ERROR)
                    return res;
                // Only the magnitude is sent, since the sign travels in the "<" or ">" prefix.
                strCommand += string.Format("{0}\r", Math.Abs(iOffsetSpeed));

                // Envoi de la valeur
                try
                {
                    PortWrite(strCommand);
                }
                catch (DeviceException e)
                {
                    return e.ErrorCode;
                }

                return NO_ERROR;
            }
        }

        /// <summary>
        /// Leaves the stored direction unchanged. The value sent is 1 for 14 steps, 2 for 28 steps
        /// and 1 for 128 steps, so going forward in 28-step mode sends "&gt; 2".
        /// </summary>
        public long SetTestBenchSpeedEmergencyStop()
        {
            // Récupération du mode en cours
            SprogMode currentMode;
            long lrc = GetLastModeApplied(out currentMode);
            if (lrc != NO_ERROR)
                return lrc;

            // Calcul de la vitesse à envoyer pour un E
            int iValue = Convert.ToInt32(currentMode._09_Sp14) + Convert.ToInt32(currentMode._10_Sp28) * 2 + Convert.ToInt32(currentMode._11_Sp128);

            string strCommand;
            // Progammation du sens de la vitesse
            if (_eCurrentSpeedDirection == SpeedDirection.Forward)
                strCommand = "> ";
            else
                strCommand = "< ";

            strCommand += string.Format("{0}\r", iValue);

            // Envoi de la valeur
            try
            {
                PortWrite(strCommand);
            }
            catch (DeviceException e)
            {
                return e.ErrorCode;
            }

            return NO_ERROR;
        }

        /// <summary>
        /// Builds a DCC function packet and sends it with the "O" command: the address bytes, then
        /// the instruction byte or bytes for the group holding iFunction. These are filled from the
        /// stored states, so the other functions in that group keep their last requested values.
        /// </summary>
        public long SetTestBenchFunction(int iAddress, int iFunction, bool bActivate)
        {
            lock (_lockSprogDevice)
            {
                List<byte> listBytes = new List<byte>();

                BitArray byte1 = new BitArray(8, false);
                BitArray byte2 = null;

                // Stockage du nouvel état d'une fonction
                StoreFunctionStatus(iAddress, iFunction, bActivate);

                // On va chercher le tableau des fonctions pour l'adresse spécifiée.
                bool[] fctStatus = _fctStatusByAddresses[iAddress];

                // -------------
                // Adresse
                if (iAddress < 100)
                {
                    // Ecriture en mode court, 1 seul octet pour l'adresse
                    listBytes.Add((byte)iAddress);
                }
                else
                {
                    //Ecriture en mode long, 2 octet pour l'adresse
                    listBytes.Add((byte)(192 + (iAddress / 256)));
                    // Addresses from 100 up take two bytes, the first with its top two bits set
                    // (192 = 0xC0) plus the high part, so 1000 gives 0xC3 then 0xE8; lower
                    // addresses go into one byte as they are.
                    listBytes.Add((byte)(iAddress % 256));
                }

                // -------------
                // Déclenche la fonction en fonction de ce qui est demandé
                // F0 - F4
                if (iFunction < 5)
                {
                    // The F0 to F4 group puts 100 in the top bits, F0 in bit 4 and F4 down to F1
                    // in bits 3 to 0; address 3 with only F0 on gives 0x90, sent as "O 03 90 ".
                    byte1[7] = true;
                    byte1[6] = false;
                    byte1[5] = false;
                    byte1[4] = fctStatus[0];

                    byte1[3] = fctStatus[4];
                    byte1[2] = fctStatus[3];
                    byte1[1] = fctStatus[2];
                    byte1[0] = fctStatus[1];
                }
                // F5 - F8
                else if (iFunction >= 5 && iFunction < 9)
                {
                    // The F5 to F8 group uses the top nibble 1011, with F8 down to F5 in bits 3 to
                    // 0; only F5 on gives 0xB1.
                    byte1[7] = true;
                    byte1[6] = false;
                    byte1[5] = true;
                    byte1[4] = true;

                    byte1[3] = fctStatus[8];
                    byte1[2] = fctStatus[7];
                    byte1[1] = fctStatus[6];
                    byte1[0] = fctStatus[5];
                }
                // F9 - F12
                else if (iFunction >= 9 && iFunction < 13)
                {
                    // The F9 to F12 group uses the top nibble 1010, with F12 down to F9 in bits 3
                    // to 0.
                    byte1[7] = true;
                    byte1[6] = false;
                    byte1[5] = true;
                    byte1[4] = false;

                    byte1[3] = fctStatus[12];
                    byte1[2] = fctStatus[11];
                    byte1[1] = fctStatus[10];
                    byte1[0] = fctStatus[9];
                }
                // F13 - F20
                else if (iFunction >= 13 && iFunction < 21)
                {
                    // The F13 to F20 group uses the fixed first byte 0xDE, followed by a second
                    // byte holding F20 down to F13 in bits 7 to 0.
                    byte1[7] = true;
                    byte1[6] = true;
                    byte1[5] = false;
                    byte1[4] = true;

                    byte1[3] = true;
                    byte1[2] = true;
                    byte1[1] = true;
                    byte1[0] = false;

                    byte2 = new BitArray(8, false);

                    byte2[7] = fctStatus[20];
                    byte2[6] = fctStatus[19];
                    byte2[5] = fctStatus[18];
                    byte2[4] = fctStatus[17];
                    byte2[3] = fctStatus[16];
                    byte2[2] = fctStatus[15];
                    byte2[1] = fctStatus[14];
                    byte2[0] = fctStatus[13];
                }
                // F21 - F28
                else if (iFunction >= 21 && iFunction < 29)
                {
                    // The F21 to F28 group uses the fixed first byte 0xDF, followed by F28 down to
                    // F21 in bits 7 to 0.
                    byte1[7] = true;
                    byte1[6] = true;
                    byte1[5] = false;
                    byte1[4] = true;

                    byte1[3] = true;
                    byte1[2] = true;
                    byte1[1] = true;
                    byte1[0] = true;

                    byte2 = new BitArray(8, false);

                    byte2[7] = fctStatus[28];
                    byte2[6] = fctStatus[27];
                    byte2[5] = fctStatus[26];
                    byte2[4] = fctStatus[25];
                    byte2[3] = fctStatus[24];
                    byte2[2] = fctStatus[23];
                    byte2[1] = fctStatus[22];
                    byte2[0] = fctStatus[21];
                }

                // byte2 stays null for the one-byte groups, so only byte1 is appended.
                listBytes.AddRange(ConvertToListBytes(byte1, byte2));

                // Envoi de la valeur
                try
                {
                    PortWrite(BuildOutputCommand(listBytes));
                }
                catch (DeviceException e)
                {
                    return e.ErrorCode;
                }

                return NO_ERROR;
            }
        }

        /// <summary>
        /// Refuses addresses of 512 and above. The first byte is 0x80 plus address bits 5 to 0.
        /// Address bits 8 to 6 are inverted into bits 6 to 4 of the second byte, which also carries
        /// a set bit 7, the activate flag in bit 3 and the low three bits of iFunction in bits 2 to
        /// 0.
        /// </summary>
        public long SetTestBenchFunctionAccessory(int iAddress, int iFunction, bool bActivate)
        {
            lock (_lockSprogDevice)
            {
                // Contrôle adresse
                if (iAddress >= 512)
                    return ERR_HD_ACCESSORY_ADDRESS_TOO_HIGH;

                List<byte> listBytes = new List<byte>();

                BitArray byte1;
                BitArray byte2 = new BitArray(8, false);

                // Calcul et écrase du nécessaire pour l'adresse
                byte1 = CreateBitArrayFromByte((byte)(0x80 + (iAddress % 0x40)));

                // Address 70 gives the first byte 0x86 (70 % 64 = 6) and the high part 1, which
                // inverts to 0xFE; its low bits, 110, land in bits 6 to 4.
                byte b = (byte)~(byte)(iAddress / 0x40); // on inverse les bits de poids fort issu de l'adresse
                BitArray byte2Address = CreateBitArrayFromByte(b);
                byte2[6] = byte2Address[2];
                byte2[5] = byte2Address[1];
                byte2[4] = byte2Address[0];

                // Calcul et envoi de la fonction à déclencher
                byte2[7] = true;
                byte2[3] = bActivate;
                BitArray byteFunction = CreateBitArrayFromByte((byte)iFunction);
                // Only bits 0 to 2 of iFunction are used, so function 9 acts as 1; address 70,
                // function 1 and activate true give the second byte 0xE9 and the command "O 86 e9
                // ".
                byte2[2] = byteFunction[2];
                byte2[1] = byteFunction[1];
                byte2[0] = byteFunction[0];

                listBytes.AddRange(ConvertToListBytes(byte1, byte2));


                // Envoi de la valeur
                try
                {
                    PortWrite(BuildOutputCommand(listBytes));
                }
                catch (DeviceException e)
                {
                    return e.ErrorCode;
                }

                return NO_ERROR;
            }
        }
    }
}
