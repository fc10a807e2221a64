/*
 * Appends timestamped, severity-tagged lines to a text log file whose path is set by
 * Initialization. Each write opens the file in append mode and closes it again, so nothing stays
 * open between calls. Write failures are caught and stored as the last error message, optionally
 * shown in a message box, and reported as a false return rather than an exception. Initialization
 * must run first; until then the path is null, so every write fails and returns false.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;

namespace ElviMex.Utils.Windows
{
    /// <summary>
    /// Enumération des différentes priorités de méssages possibles pour les Traces
    /// </summary>
    public enum TraceType
    {
        /// <summary>
        /// Each member maps to an upper-case label in FormatTraceType.
        /// </summary>
        Info,
        Warning,
        Error,
        Err_Fatal,
    }

    /// <summary>
    /// Callers either construct their own instance through the public constructor or use the
    /// Singleton base.
    /// </summary>
    public class TraceMgr : Singleton<TraceMgr>
    {
        // Constantes
        private const string STR_LOG_FILE_NAME = "LogFile.txt";
        private const string MSG_BOX_ERR_TITLE = "Erreur interne dans le Trace Manager";

        // Membres
        private string _strLogFilePath;
        /// <summary>
        /// Off by default; only Initialization or ShowErrorMessageBox turns it on.
        /// </summary>
        private bool _bShowErrMsg;
        /// <summary>
        /// Keeps only the most recent failure; a later successful write does not clear it.
        /// </summary>
        private string _strLastErrMsg;

        // Constructeur
        public TraceMgr()
        {
            _bShowErrMsg = false;
        }

        /// <summary>
        /// Always records the message; the box is shown only when _bShowErrMsg is true.
        /// </summary>
        private void ManageErrorMessage(string strErrMsg)
        {
            _strLastErrMsg = strErrMsg;
            if (_bShowErrMsg == true)
            {
                MessageBox.Show(strErrMsg, MSG_BOX_ERR_TITLE, MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        private bool AppendMessageToLogFile(string strMsg)
        {
            try
            {
                // Append mode creates the file if it does not exist and otherwise adds to its end.
                // The using block closes the file even when WriteLine throws.
                using (StreamWriter sw = new StreamWriter(_strLogFilePath, true))
                {
                    sw.WriteLine(strMsg);
                }
                return true;
            }
            catch (Exception e)
            {
                // Any exception, including a null path before Initialization, ends up here and
                // becomes a false return.
                ManageErrorMessage(e.Message);
                return false;
            }
        }

        private string FormatTraceType(TraceType eType)
        {
            string strType;

            switch (eType)
            {
                case TraceType.Info:
                    strType = "INFO";
                    break;
                case TraceType.Warning:
                    strType = "WARNING";
                    break;
                case TraceType.Error:
                    strType = "ERROR";
                    break;
                case TraceType.Err_Fatal:
                    strType = "FATAL ERROR";
                    break;
                // Reached only for a value cast from an integer outside the four named members.
                default:
                    strType = "UNKNOWN TRACE TYPE";
                    break;
            }

            return strType;
        }

        // Propriétés
        public string LogFilePath
        {
            get { return _strLogFilePath; }
            set { _strLogFilePath = value; }
        }

        public bool ShowErrorMessageBox
        {
            get { return _bShowErrMsg; }
            set { _bShowErrMsg = value; }
        }

        public string LastErrorMessage
        {
            get { return _strLastErrMsg; }
        }

        /// <summary>
        ///     Rafraichissement du chemin du fichier de traces
        /// </summary>
        /// <param name="strExeFolder">
        ///     Répertoire de l'exécutable
        /// </param>
        /// <param name="bShowErrMsg">
        ///     True si on désire que le programme montre les messages d'erreur issu d'une fonction en échec
        /// </param>
        public void Initialization(string strExeFolder, bool bShowErrMsg)
        {
            // Uses the default file name LogFile.txt in the given folder.
            Initialization(strExeFolder, STR_LOG_FILE_NAME, bShowErrMsg);
        }

        /// <summary>
        ///     Rafraichissement du chemin du fichier de traces
        /// </summary>
        /// <param name="strExeFolder">
        ///     Répertoire de l'exécutable
        /// </param>
        /// <param name="strLogFileName">
        ///     Nom du fichier log
        /// </param>
        /// <param name="bShowErrMsg">
        ///     True si on désire que le programme montre les messages d'erreur issu d'une fonction en échec
        /// </param>
        public void Initialization(string strExeFolder, string strLogFileName, bool bShowErrMsg)
        {
            // Path.Combine("bin", "LogFile.txt") gives bin\LogFile.txt on Windows. A rooted
            // strLogFileName replaces the folder entirely.
            _strLogFilePath = Path.Combine(strExeFolder, strLogFileName);
            _bShowErrMsg = bShowErrMsg;
        }

        public bool Add(TraceType eType, string strMsg)
        {
            // Produces lines such as "dd/MM/yyyy HH:mm:ss - WARNING - text", using local time.
            return AppendMessageToLogFile(String.Format("{0:dd/MM/yyyy HH:mm:ss}", System.DateTime.Now) + " - " + FormatTraceType(eType) + " - " + strMsg);
        }

        public bool AddWithStackTrace(TraceType eType, string strMsg)
        {
            // Frame 1 is the method that called AddWithStackTrace, so its declaring type and name
            // are appended.
            StackFrame sf = new StackTrace().GetFrame(1);
            string strFullMsg = string.Format("{0} - {1}.{2}", strMsg, sf.GetMethod().DeclaringType.FullName, sf.GetMethod().Name);
            return Add(eType, strFullMsg);
        }

        public bool AddWithStackTrace(TraceType eType, Exception excep)
        {
            // The exception's own stack trace text follows its message on the same log entry.
            string strFullMsg = string.Format("{0} - {1}", excep.Message, excep.StackTrace);
            return Add(eType, strFullMsg);
        }

        public bool AddStartMessage()
        {
            // The non-short-circuit & makes all four writes run even if an earlier one fails. The
            // result is true only if every write succeeded.
            return AppendMessageToLogFile("")
                & AppendMessageToLogFile("======================================================================================================")
                & Add(TraceType.Info, "START APPLICATION : Let's go !")
                & AppendMessageToLogFile("======================================================================================================");
        }

        /// <summary>
        /// Like AddStartMessage, both writes always run, and the result is true only when both
        /// succeed.
        /// </summary>
        public bool AddCloseMessage()
        {
            return Add(TraceType.Info, "APPLICATION CLOSED")
                & AppendMessageToLogFile("------------------------------------------------------------------------------------------------------");
        }
    }
}
