using System;

namespace BrireNex.Sprog
{
    public class SprogStatus
    {
        private int _AN0;
        private int _AN1;
        private int _AN2;

        /// <summary>
        /// Constructor
        /// </summary>
        public SprogStatus(string strHexAnswer)
        {
            // These stay 0 when the answer is empty or does not split into four parts.
            _AN0 = 0;
            _AN1 = 0;
            _AN2 = 0;
            SetFromHexAnswer(strHexAnswer);
        }

        /// <summary>
        /// Converti un code hexa (2 chiffres) en valeur décimale.
        /// </summary>
        private int ConverHexToDecimal(string strHexValue)
        {
            // Non-hex text throws FormatException, which nothing here catches, so the constructor
            // throws.
            return int.Parse(strHexValue, System.Globalization.NumberStyles.HexNumber);
        }

        private void SetFromHexAnswer(string strHexValues)
        {
            // test de conception
            if (string.IsNullOrEmpty(strHexValues))
                return;

            // On va effectuer un splitt sur la valeur hexadecimal
            string[] strArr = strHexValues.Split(new string[] { "h" }, StringSplitOptions.RemoveEmptyEntries);

            // Il nous faut exactement 4 valeurs suite à un appel de S
            if (strArr.Length != 4)
                return;

            // On nettoie les espaces ...
            _AN0 = ConverHexToDecimal(strArr[1].Replace(" ", ""));
            _AN1 = ConverHexToDecimal(strArr[2].Replace(" ", ""));
            _AN2 = ConverHexToDecimal(strArr[3].Replace(" ", ""));
        }

        /// <summary>
        /// Threshold for overload detection
        /// </summary>
        public int AN0
        {
            get { return _AN0; }
        }

        /// <summary>
        /// Instantaneous output current flowing in the locomotive.
        /// </summary>
        public int OutputReading
        {
            get { return _AN1; }
        }


        /// <summary>
        /// Limiting value of output current.
        /// </summary>
        public int AN2
        {
            get { return _AN2; }
        }
    }
}
