/*
 * Static helpers for DCC data. They convert a CV and its optional primary and secondary indices to
 * and from dotted address text. They also read arrays of used-bit flags and convert between speed
 * percentages and speed steps. Address parts that do not parse become 0 instead of raising an
 * error.
 */
using System;
using System.Collections;

namespace LibDccDomain
{
    public class Utils
    {
        public const char DCC_ADDRESS_SEP = '.';
        public const int DCC_MAX_LOC_FUNC = 28;

        /// <summary>
        /// Returns 0 for null, empty or non-integer text, so "x.5" is read as CV 0 with index 5.
        /// </summary>
        private static int ConvertStringToIntSafely(string strValue)
        {
            int iValue;
            if (int.TryParse(strValue, out iValue))
            {
                return iValue;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Turns the mirrored first-bit position into that bit's value: a flag at array position 0
        /// gives index 7 and value 128, and a flag at position 7 gives value 1. Returns -1 when no
        /// flag is set.
        /// </summary>
        public static int GetCvValueForFirstBitUsed(BitArray bitsUsed)
        {
            int iBitUsedFirstIndex = GetFirstBitUsedIndex(bitsUsed);
            return (iBitUsedFirstIndex == -1) ? -1 : (int)Math.Pow(2, iBitUsedFirstIndex);
        }

        /// <summary>
        /// Scans from position 0 and returns 7 minus the first position holding true, so array
        /// position 0 is reported as bit 7. The fixed 7 matches the eight-flag arrays that
        /// JmriVariable creates.
        /// </summary>
        public static int GetFirstBitUsedIndex(BitArray bitsUsed)
        {
            int i = 0;
            bool bFound = false;
            while ((!bFound) && (i < bitsUsed.Length))
            {
                if (bitsUsed[i])
                {
                    bFound = true;
                }
                else
                {
                    i++;
                }
            }
            return (!bFound) ? -1 : 7 - i;
        }

        /// <summary>
        /// Writes one character per flag in array order, position 0 first; an empty array gives "".
        /// </summary>
        public static string BuildStringByte(BitArray bits)
        {
            string strByte = "";
            foreach (bool bPulsed in bits)
            {
                strByte += bPulsed ? "1" : "0";
            }
            return strByte;
        }

        /// <summary>
        /// One part gives the CV only. Two parts give the CV and the primary index, in the order
        /// set by cvFirst. Three or more parts use the first three and ignore the rest. With
        /// cvFirst, "29.16.3" gives CV 29, primary index 16 and secondary index 3; without it, the
        /// same text gives primary index 29, secondary index 16 and CV 3.
        /// </summary>
        public static void ExtractCvPiSiFromAddressFull(string strAddress, 
            out int iCV, out int? iPI, out int? iSI, bool cvFirst = true)
        {
            string[] astrValue = strAddress.Split(DCC_ADDRESS_SEP);
            if (astrValue.Length == 0)
            {
                iCV = 0;
                iPI = null;
                iSI = null;
                return;
            }

            if (astrValue.Length == 1)
            {
                iCV = ConvertStringToIntSafely(astrValue[0]);
                iPI = null;
                iSI = null;
                return;
            }

            if (astrValue.Length == 2)
            {
                if (cvFirst)
                {
                    iCV = ConvertStringToIntSafely(astrValue[0]);
                    iPI = ConvertStringToIntSafely(astrValue[1]);
                    iSI = null;
                }
                else
                {
                    iPI = ConvertStringToIntSafely(astrValue[0]);
                    iSI = null;
                    iCV = ConvertStringToIntSafely(astrValue[1]);
                }
                return;
            }

            if (cvFirst)
            {
                iCV = ConvertStringToIntSafely(astrValue[0]);
                iPI = ConvertStringToIntSafely(astrValue[1]);
                iSI = ConvertStringToIntSafely(astrValue[2]);
            }
            else
            {
                iPI = ConvertStringToIntSafely(astrValue[0]);
                iSI = ConvertStringToIntSafely(astrValue[1]);
                iCV = ConvertStringToIntSafely(astrValue[2]);
            }
            return;
        }

        /// <summary>
        /// Reverses the extraction. With cvFirst, the CV comes first and each present index follows
        /// a dot. Otherwise each present index is followed by a dot and the CV comes last, so CV 29
        /// with index 16 gives "29.16" or "16.29". A null primary index with a secondary index
        /// present writes only the secondary one, and parsing reads it back as the primary index.
        /// </summary>
        public static string BuildCvAddressFull(int cv, int? pi, int? si, bool cvFirst = true)
        {
            string cvAddressFull = string.Empty;
            if (cvFirst)
            {
                cvAddressFull = cv.ToString();
                if (pi.HasValue)
                {
                    cvAddressFull += DCC_ADDRESS_SEP + pi.Value.ToString();
                }
                if (si.HasValue)
                {
                    cvAddressFull += DCC_ADDRESS_SEP + si.Value.ToString();
                }
            }
            else
            {
                if (pi.HasValue)
                {
                    cvAddressFull += pi.Value.ToString() + DCC_ADDRESS_SEP;
                }
                if (si.HasValue)
                {
                    cvAddressFull += si.Value.ToString() + DCC_ADDRESS_SEP;
                }
                cvAddressFull += cv.ToString();
            }
            return cvAddressFull;
        }

        /// <summary>
        /// Produces the cvFirst layout. Under C# overload rules, a call with three arguments binds
        /// here, because this overload needs no omitted optional parameter; the four-parameter
        /// overload runs only when cvFirst is passed.
        /// </summary>
        public static string BuildCvAddressFull(int iCV, int? iPI, int? iSI)
        {
            string strCvAddressFull = iCV.ToString();
            if (iPI.HasValue)
            {
                strCvAddressFull += "." + iPI.Value.ToString();
            }
            if (iSI.HasValue)
            {
                strCvAddressFull += "." + iSI.Value.ToString();
            }
            return strCvAddressFull;
        }

        /// <summary>
        /// Any separator marks the address as indexed: "29" gives false and "29.16" gives true.
        /// </summary>
        public static bool IsIndexedVariableCV(string address)
        {
            return address.Contains(string.Format("{0}",DCC_ADDRESS_SEP));
        }

        /// <summary>
        /// Multiplies by the mode's step count, divides by 100 and truncates toward zero. For
        /// example, 50% in Steps28 gives 14, 10% in Steps14 gives 1.4, cut to 1, and 100% in
        /// Steps128 gives 126.
        /// </summary>
        public static int CalculateSpeedStep(double percentage, SpeedSteps speedStepsMode)
        {
            return (int)(percentage * (int)speedStepsMode / 100);
        }

        /// <summary>
        /// The reverse calculation, without rounding: step 14 in Steps28 gives 50.0. A truncated
        /// step therefore converts back to a lower percentage than the one it came from.
        /// </summary>
        public static double CalculateSpeedPercentage(int speedStep, SpeedSteps speedStepsMode)
        {
            return speedStep * 100.0 / (int)speedStepsMode;
        }
    }
}
