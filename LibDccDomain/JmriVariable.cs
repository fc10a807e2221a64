/*
 * Describes one decoder CV: its number, optional primary and secondary index, label, default
 * value, allowed range, used bits, an output number and a function name. The value -1 marks an
 * unset CV, index or output. CvAddressFull turns the number and indices into dotted text and
 * parses such text back through Utils. Static predicates select variables by CV number or label.
 */
using System.Collections;

namespace LibDccDomain
{
    public class JmriVariable
    {
        #region ATTRIBUTE(S) DE CLASSE
        private int _iCV;
        private int _iPI;
        private int _iSI;
        private string _strLabel;
        private int _iDefValue;
        private int _iMinValue;
        private int _iMaxValue;
        /// <summary>
        /// Eight flags, all false at first. SetBitUsed and Utils.GetFirstBitUsedIndex read the
        /// flags by position.
        /// </summary>
        private BitArray _bitUsed;
        private int _iMinOut;
        private string _strFunctionName;
        #endregion

        #region CONSTRUCTEUR(S)
        public JmriVariable()
        {
            this._iCV = -1;
            this._iPI = -1;
            this._iSI = -1;
            this._strLabel = "?";
            this._iDefValue = 0;
            this._iMinValue = 0;
            this._iMaxValue = 255;
            this._bitUsed = new BitArray(8);
            this._iMinOut = -1;
            this._strFunctionName = null;
        }

        public JmriVariable(int iCvNumber) : this()
        {
            this._iCV = iCvNumber;
        }
        #endregion

        #region METHODE(S) DE CLASSE: METHODE(S) PRIVEE(S)
        /// <summary>
        /// Indices of -1 become null, so Utils leaves them out. For example, CV 29 with primary
        /// index 16 and secondary index -1 gives "29.16".
        /// </summary>
        private string BuildCvAddressFull()
        {
            return LibDccDomain.Utils.BuildCvAddressFull(this._iCV, 
                (this._iPI == -1) ? (int?)null : this._iPI, 
                (this._iSI == -1) ? (int?)null : this._iSI);
        }

        /// <summary>
        /// Parses with the CV first and writes straight into the CV field. Missing index parts
        /// become -1. Parts that do not parse as integers become 0 through Utils, so "1.2.3" gives
        /// 1/2/3, "7" gives 7/-1/-1 and "x.4" gives 0/4/-1.
        /// </summary>
        private void FillCvPiSiFromAddressFull(string strAddress)
        {
            int? iPi, iSi;
            LibDccDomain.Utils.ExtractCvPiSiFromAddressFull(strAddress, out this._iCV, out iPi, out iSi, true);
            this._iPI = iPi.GetValueOrDefault(-1);
            this._iSI = iSi.GetValueOrDefault(-1);
        }
        #endregion

        #region METHODE(S) DE CLASSE: METHODE(S) PUBLIQUE(S)
        /// <summary>
        /// All flags are cleared first, so each call replaces the previous selection; calling with
        /// no arguments clears every flag. Indices outside the current array length are ignored
        /// without error.
        /// </summary>
        public void SetBitUsed(params int[] aiBitUsedIndex)
        {
            this._bitUsed.SetAll(false);
            foreach (int iBit in aiBitUsedIndex)
            {
                if ((iBit < this._bitUsed.Length) && (iBit >= 0))
                {
                    this._bitUsed[iBit] = true; 
                }
            }
        }

        /// <summary>
        /// Uses the same layout as CvAddressFull. With the primary index unset and the secondary
        /// index set, the secondary index appears in the first dotted slot: CV 1 with secondary
        /// index 5 gives "1.5".
        /// </summary>
        public override string ToString()
        {
            string strCvAddressFull = this._iCV.ToString();

            if (this._iPI != -1)
            {
                strCvAddressFull += "." + this._iPI.ToString();
            }
            if (this._iSI != -1)
            {
                strCvAddressFull += "." + this._iSI.ToString();
            }
            return strCvAddressFull;
        }
        #endregion

        #region METHODE(S) PREDICATE(S)
        /// <summary>
        /// Compares the CV number only, so every indexed variable on that CV matches.
        /// </summary>
        public static System.Predicate<JmriVariable> ByCvNumber(int iCvNumber)
        {
            return delegate (JmriVariable variable) { return (variable.CV == iCvNumber); };
        }

        public static System.Predicate<JmriVariable> ByLabel(string strLabel)
        {
            return delegate (JmriVariable variable) { return (variable.Label == strLabel); };
        }
        #endregion

        #region ACCESSEURS
        public int CV { get { return this._iCV; } set { this._iCV = value; } }
        public string CvAddressFull { get { return BuildCvAddressFull(); } set { FillCvPiSiFromAddressFull(value); } }
        public int PrimaryIndex { get { return this._iPI; } set { this._iPI = value; } }
        public int SecondaryIndex { get { return this._iSI; } set { this._iSI = value; } }
        public string Label { get { return this._strLabel; } set { this._strLabel = value; } }
        public int DefaultValue { get { return this._iDefValue; } set { this._iDefValue = value; } }
        public int MinimumValue { get { return this._iMinValue; } set { this._iMinValue = value; } }
        public int MaximumValue { get { return this._iMaxValue; } set { this._iMaxValue = value; } }
        /// <summary>
        /// The setter can install an array of a different length, and SetBitUsed then bounds its
        /// indices by that new length.
        /// </summary>
        public BitArray BitUsed { get { return this._bitUsed; } set { this._bitUsed = value; } }
        public int DecoderOutput { get { return this._iMinOut; } set { this._iMinOut = value; } }
        public string FunctionName { get { return this._strFunctionName; } set { this._strFunctionName = value; } }
        #endregion
    }
}
