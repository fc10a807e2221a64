// STAND-IN : joue un appareil série (programmateur SPROG, carte relais GCE X220 ou X440,
// périphérique Arduino) au bout d'une paire de pseudo-terminaux faite par socat, pour faire
// tourner les parties 003 à 005 sans matériel. Il répond depuis son propre état et affiche
// chaque commande reçue. Il s'arrête quand son entrée standard se ferme (ou sur Ctrl+C).
// Usage : mono DeviceStandIn.exe <port côté projet> sprog|x220|x440|arduino [nom] [version]
// (avec LD_PRELOAD=libptyline.so, comme le projet)
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;

namespace DeviceStandIn
{
    public static class Program
    {
        #region CONSTANTE(S)
        private const int SPROG_CV_MAX = 1024;
        private const int DECODER_CV_COUNT = 256;       // CV présents sur le décodeur de la voie de programmation
        private const int SPROG_OVERLOAD_THRESHOLD = 0x3E8;
        private const int SPROG_CURRENT_LIMIT = 0x320;
        private const int SPROG_IDLE_CURRENT = 0x12;    // courant de la voie sous tension, sans locomotive qui roule
        #endregion

        #region ATTRIBUT(S) DE CLASSE
        private static SerialPort _serialPort;
        private static string _strKind;
        private static string _strName;
        private static string _strVersion;
        private static int _iMode = 0x0400;             // mode SPROG : 28 crans
        private static bool _bZtc;
        private static bool _bTrackPower;
        private static int _iAddress = 3;
        private static int[] _aiCvValues = new int[DECODER_CV_COUNT + 1];
        private static bool[] _abRelays;
        #endregion

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("Usage : DeviceStandIn <port> sprog|x220|x440|arduino [nom] [version]");
                return 1;
            }
            _strKind = args[1];
            _strName = args.Length > 2 ? args[2] : "";
            _strVersion = args.Length > 3 ? args[3] : "";
            _abRelays = new bool[_strKind == "x440" ? 4 : 2];

            string strDeviceSide = args[0] + ".device";
            Process socat = Process.Start(new ProcessStartInfo("socat",
                string.Format("pty,raw,echo=0,link={0} pty,raw,echo=0,link={1}", args[0], strDeviceSide)) { UseShellExecute = false });
            Console.CancelKeyPress += (sender, e) => socat.Kill();
            while (!File.Exists(args[0]) || !File.Exists(strDeviceSide))
                Thread.Sleep(10);

            _serialPort = new SerialPort(strDeviceSide);
            _serialPort.Open();
            new Thread(Serve) { IsBackground = true }.Start();
            Console.WriteLine("PRET {0} ({1})", args[0], _strKind);

            while (Console.In.ReadLine() != null)
            {
            }
            socat.Kill();
            return 0;
        }

        #region METHODE(S) PRIVEE(S)
        private static void Serve()
        {
            StringBuilder sbCommand = new StringBuilder();
            while (true)
            {
                char c = (char)_serialPort.ReadByte();
                if (_strKind == "x220" || _strKind == "x440")
                {
                    ServeGce(c);
                }
                else if (c != '\r' && c != '\n')
                {
                    sbCommand.Append(c);
                }
                else if (sbCommand.Length > 0)
                {
                    string strCommand = sbCommand.ToString();
                    sbCommand.Clear();
                    Console.WriteLine(strCommand);
                    string strAnswer = (_strKind == "sprog") ? AnswerSprog(strCommand) : AnswerArduino(strCommand);
                    if (strAnswer != null)
                        _serialPort.Write(strAnswer);
                }
            }
        }

        /// <summary>
        /// Carte GCE : "S" relais(1..n) état(0/1) sans terminaison ; "?" donne l'état de chaque relais
        /// </summary>
        private static void ServeGce(char c)
        {
            if (c == 'S')
            {
                int iRelay = _serialPort.ReadByte() - '0';
                bool bState = _serialPort.ReadByte() == '1';
                Console.WriteLine("S{0}{1}", iRelay, bState ? 1 : 0);
                if (iRelay >= 1 && iRelay <= _abRelays.Length)
                    _abRelays[iRelay - 1] = bState;
            }
            else if (c == '?')
            {
                Console.WriteLine("?");
                StringBuilder sbAnswer = new StringBuilder();
                for (int i = 0; i < _abRelays.Length; i++)
                    sbAnswer.AppendFormat("s{0}{1};", i + 1, _abRelays[i] ? 1 : 0);
                _serialPort.Write(sbAnswer + "\r\n");
            }
        }

        private static string AnswerArduino(string strCommand)
        {
            return (strCommand == "?") ? _strName + " " + _strVersion + "\r\n" : null;
        }

        private static string Prompt(string strAnswer)
        {
            return strAnswer + "\r\nP>";
        }

        /// <summary>
        /// SPROG : les commandes sans réponse attendue par le projet ne reçoivent rien
        /// </summary>
        private static string AnswerSprog(string strCommand)
        {
            string[] astrArgs = strCommand.Substring(1).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
            switch (strCommand[0])
            {
                case '?':
                    return Prompt(_strName + " Ver " + _strVersion);
                case 'M':
                    if (astrArgs.Length == 0)
                        return Prompt("M=h" + _iMode.ToString("X4"));
                    _iMode = int.Parse(astrArgs[0]);
                    return null;
                case 'Z':
                    if (astrArgs.Length == 0)
                        return Prompt(_bZtc ? "1" : "0");
                    _bZtc = astrArgs[0] == "1";
                    return null;
                case 'A':
                    if (astrArgs.Length == 0)
                        return Prompt("= " + _iAddress);
                    _iAddress = int.Parse(astrArgs[0]);
                    return null;
                case 'C':
                case 'V':
                    return Prompt(AnswerCv(astrArgs));
                case 'S':
                    return Prompt(string.Format("S h{0:X4} h{1:X4} h{2:X4}", SPROG_OVERLOAD_THRESHOLD, _bTrackPower ? SPROG_IDLE_CURRENT : 0, SPROG_CURRENT_LIMIT));
                case '+':
                case '-':
                    _bTrackPower = strCommand[0] == '+';
                    return null;
                case 'W':
                case '>':
                case '<':
                case 'O':
                    return null;
                default:
                    return Prompt("!E");
            }
        }

        /// <summary>
        /// Lecture ("C cv") ou écriture ("C cv valeur") d'un CV du décodeur de la voie de programmation
        /// </summary>
        private static string AnswerCv(string[] astrArgs)
        {
            int iCv;
            if (astrArgs.Length == 0 || !int.TryParse(astrArgs[0], out iCv) || iCv < 1 || iCv > SPROG_CV_MAX)
                return "!E";
            if (iCv > DECODER_CV_COUNT)
                return "No Ack";
            if (astrArgs.Length == 1)
                return "= h" + _aiCvValues[iCv].ToString("X2");
            _aiCvValues[iCv] = int.Parse(astrArgs[1]);
            return "";
        }
        #endregion
    }
}
