/*
 * Converts locomotive settings, namely the address, the acceleration and braking rates and a basic
 * speed curve, into DccAction CV writes, and recovers those settings from a list of actions.
 * Percent values are mapped linearly onto each CV's range, taken from the decoder description
 * given to the constructor, so those methods need a non-null decoder. Address and option byte
 * handling uses only the fixed CVs 1, 17, 18 and 29. Each Translate method has an Invert partner
 * that reads the same CVs back, and the round trip holds up to rounding.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;

namespace LibDccDomain
{
    /// <summary>
    /// classe de traduction et conversion des CV
    /// </summary>
    public class DccTranslator
    {
        /// <summary>
        /// utilisable 10239
        /// </summary>
        public const int MAX_ID = 10239;
        /// <summary>
        /// Adr accessory decoder 9 bits
        /// </summary>
        public const int MAX_ACC_ID = 511;     // 9 bits

        /// <summary>
        /// Null when built with the parameterless constructor; every method that reads CV ranges
        /// then fails, so only the address and option byte methods fit that case.
        /// </summary>
        private JmriDccDecoder _decoderType;

        /// <summary>
        /// CTOR - si decoder (variables, id/staff, basic speed controle)
        /// </summary>
        /// <param name="decoderType"></param>
        public DccTranslator(JmriDccDecoder decoderType)
        {
            _decoderType = decoderType;
        }

        /// <summary>
        /// CTOR - cas accesories = pas de variables ou autre
        /// </summary>
        public DccTranslator()
        {
            _decoderType = null;
        }

        /// <summary>
        /// conversion % en range min-max pour une variable 
        /// </summary>
        /// <param name="iPer"></param>
        /// <param name="varCV"></param>
        /// <returns></returns>
        public int ConvertPerToCvRange(int iPer, JmriVariable varCV)
        {
            // Example with min 0 and max 255: 50% gives 50*255/100.0 = 127.5, which Math.Round
            // rounds to the even 128; 0% gives the minimum and 100% the maximum.
            return (int)Math.Round(iPer * (varCV.MaximumValue - varCV.MinimumValue) / 100.0 + varCV.MinimumValue);
        }

        /// <summary>
        /// inverse traduction % for cv range
        /// </summary>
        /// <param name="iCvValue"></param>
        /// <param name="varCV"></param>
        /// <returns></returns>
        public int ConvertCvRangeToPer(int iCvValue, JmriVariable varCV)
        {
            // Inverse of ConvertPerToCvRange: 128 on a 0..255 range gives 12800/255 = 50.2,
            // rounded to 50.
            return (int)Math.Round((iCvValue - varCV.MinimumValue) * 100.0 / (varCV.MaximumValue - varCV.MinimumValue));
        }

        /// <summary>
        /// conversion CV option byte
        /// </summary>
        /// <param name="bitArray"></param>
        /// <returns></returns>
        private DccAction TranslateCvOptionByte(BitArray bitArray, int iCV)
        {
            int[] iBits = new int[1];
            // Packs the bits into one int with bit 0 lowest, so at most 32 bits fit; {true, false,
            // true} gives 5.
            bitArray.CopyTo(iBits, 0);
            return new DccAction(iCV, iBits[0]);
        }

        /// <summary>
        /// traduction concernant id CV1 et CV29 et long addresses
        /// </summary>
        /// <param name="iID">dcc loco id</param>
        /// <param name="iValueCv29">cv current value </param>
        /// <param name="lastPrimaryAddress">dernier id de SHORT address (new variable)</param>
        /// <returns></returns>
        public List<DccAction> TranslateLocomotiveID(int iID, int iValueCv29, int lastPrimaryAddress = 127)
        {
            List<DccAction> listActions = new List<DccAction>();
            // An out-of-range address gives an empty list instead of an error, so callers must
            // check for no actions.
            if ((iID < 0) || (iID > MAX_ID))
            {   // cas exceptionnel
                return listActions;
            }
            // Keeps the given CV29 value except bit 5, the bit InvertLocomotiveID reads to tell
            // short addresses from long ones.
            BitArray bits = new BitArray(BitConverter.GetBytes(iValueCv29));
            if (iID <= lastPrimaryAddress)
            {
                bits[5] = false;
                listActions.Add(new DccAction(1, iID));
            }
            else
            {
                bits[5] = true;
                // Example 1234: CV17 = 192 + 4 = 196 and CV18 = 1234 % 256 = 210; at MAX_ID 10239,
                // CV17 reaches 231 and CV18 255.
                listActions.Add(new DccAction(17, 192 + (iID / 256)));
                listActions.Add(new DccAction(18, iID % 256));
            }
            // The CV29 action always comes last, after the address CVs.
            listActions.Add(TranslateCvOptionByte(bits, 29));
            return listActions;
        }

        /// <summary>
        /// Public entry taking a bool array with bit 0 first; {false, true, true} gives 6.
        /// </summary>
        public DccAction TranslateCvOptionByte(bool[] abBits, int iCV)
        {
            return TranslateCvOptionByte(new BitArray(abBits), iCV);
        }

        /// <summary>
        /// invert locomotive id, return faux si inversion impossible
        /// </summary>
        /// <param name="listDccActions"></param>
        /// <param name="iID"></param>
        /// <returns></returns>
        public bool InvertLocomotiveID(List<DccAction> listDccActions, out int iID)
        {
            // Only CV29 is required; a missing CV1, CV17 or CV18 is passed as -1, which the
            // overload below treats as absent.
            DccAction dccCv29 = listDccActions.Find(DccAction.ByCvAddress(29));
            DccAction dccCv1 = listDccActions.Find(DccAction.ByCvAddress(1));
            DccAction dccCv17 = listDccActions.Find(DccAction.ByCvAddress(17));
            DccAction dccCv18 = listDccActions.Find(DccAction.ByCvAddress(18));
            int iVcv29;
            int iVcv1;
            int iVcv17;
            int iVcv18;
            if (dccCv29 == null)
            {   // cas exceptionnel
                iID = -1;
                return false;
            }
            iVcv29 = dccCv29.CvValue;
            iVcv1 = dccCv1 == null ? -1 : dccCv1.CvValue;
            iVcv17 = dccCv17 == null ? -1 : dccCv17.CvValue;
            iVcv18 = dccCv18 == null ? -1 : dccCv18.CvValue;
            return InvertLocomotiveID(iVcv1, iVcv17, iVcv18, iVcv29, out iID);
        }

        public bool InvertLocomotiveID(int iCvValue1, int iCvValue17, int iCvValue18, int iCvValue29, out int iID)
        {
            iID = -1;
            // Bit 5 clear selects CV1 as a short address, and bit 5 set selects CV17/CV18, so CV17
            // 196 and CV18 210 give (4*256)+210 = 1234; iID stays -1 when the needed CVs are
            // missing.
            if (!InvertTranslationCvOptionByte(iCvValue29)[5])
            {
                if (iCvValue1 == -1)
                {
                    return false;
                }
                iID = iCvValue1;
                return true;
            }
            else
            {
                if ((iCvValue17 == -1) || (iCvValue18 == -1))
                {
                    return false;
                }
                iID = ((iCvValue17 - 192) * 256) + iCvValue18;
                return true;
            }
        }

        /// <summary>
        /// traduction n'importe quel step interval
        /// </summary>
        /// <param name="iPercentage"></param>
        /// <param name="iCV"></param>
        /// <returns></returns>
        private DccAction TranslateStepInterval(int iPercentage, int iCV)
        {
            // Maps the percentage onto the decoder variable for that CV, so it needs a non-null
            // _decoderType.
            return new DccAction(iCV, ConvertPerToCvRange(iPercentage, _decoderType.GetCV(iCV)));
        }

        /// <summary>
        /// inversion n'importe quel step interval
        /// </summary>
        /// <param name="listDccActions"></param>
        /// <param name="iCV"></param>
        /// <param name="iPer"></param>
        /// <returns></returns>
        private bool InvertStepInterval(List<DccAction> listDccActions, int iCV, out int iPer)
        {
            DccAction dccAction = listDccActions.Find(DccAction.ByCvAddress(iCV));
            iPer = -1;
            if (dccAction == null)
            {
                return false;
            }
            // When the CV is missing the method returns false and iPer stays -1.
            iPer = ConvertCvRangeToPer(dccAction.CvValue, _decoderType.GetCV(iCV));
            return true;
        }

        public DccAction TranslateAccelerationStepInterval(int iPercentage)
        {
            // CV3 holds the acceleration rate and CV4 the braking rate; both go through the same
            // percent mapping.
            return TranslateStepInterval(iPercentage, 3);
        }

        public DccAction TranslateBreakingStepInterval(int iPercentage)
        {
            return TranslateStepInterval(iPercentage, 4);
        }

        public List<DccAction> TranslateBasicSpeedCurve(int iMinVoltage, int iSpeedMax, int iSpeedAverage)
        {
            List<DccAction> listDccActions = new List<DccAction>();
            // CV2 and CV6 are added only when the decoder defines them, and CV5 is always added,
            // so the list holds one to three actions.
            if (_decoderType.ContainsCV(2))
            {
                listDccActions.Add(new DccAction(2, ConvertPerToCvRange(iMinVoltage, _decoderType.GetCV(2))));
            }
            listDccActions.Add(new DccAction(5, ConvertPerToCvRange(iSpeedMax, _decoderType.GetCV(5))));
            if (_decoderType.ContainsCV(6))
            {
                listDccActions.Add(new DccAction(6, ConvertPerToCvRange(iSpeedAverage, _decoderType.GetCV(6))));
            }
            return listDccActions;
        }

        public bool InvertAccelerationStepInterval(List<DccAction> listDccActions, out int iPercentage)
        {
            return InvertStepInterval(listDccActions, 3, out iPercentage);
        }

        public bool InvertBreakingStepInterval(List<DccAction> listDccActions, out int iPercentage)
        {
            return InvertStepInterval(listDccActions, 4, out iPercentage);
        }

        public bool InvertBasicSpeedCurve(List<DccAction> listDccActions, out int iMinVoltage, out int iSpeedMax, out int iSpeedAverage)
        {
            DccAction dccMinV = listDccActions.Find(DccAction.ByCvAddress(2));   // optionnel
            DccAction dccMaxV = listDccActions.Find(DccAction.ByCvAddress(5));
            DccAction dccAverageV = listDccActions.Find(DccAction.ByCvAddress(6));   // optionnel
            // True only when CV5 is present and each of CV2 and CV6 is either present or undefined
            // for this decoder; the outputs are filled either way, with -1 for each missing
            // action.
            bool fResult = (dccMaxV != null) && ((dccMinV != null) || !_decoderType.ContainsCV(2)) && ((dccAverageV != null) || !_decoderType.ContainsCV(6));

            if (dccMinV != null)
            {
                iMinVoltage = ConvertCvRangeToPer(dccMinV.CvValue, _decoderType.GetCV(2));
            }
            else
            {
                iMinVoltage = -1;
            }
            if (dccMaxV != null)
            {
                iSpeedMax = ConvertCvRangeToPer(dccMaxV.CvValue, _decoderType.GetCV(5));
            }
            else
            {
                iSpeedMax = -1;
            }
            if (dccAverageV != null)
            {
                iSpeedAverage = ConvertCvRangeToPer(dccAverageV.CvValue, _decoderType.GetCV(6));
                return fResult;
            }
            else
            {
                iSpeedAverage = -1;
                return fResult;
            }
        }

        /// <summary>
        /// inversion tout ou rien CV option byte 
        /// </summary>
        /// <param name="iValue"></param>
        public bool[] InvertTranslationCvOptionByte(int iValue)
        {
            BitArray bits;
            bool[] abBits = new bool[8];
            // Values of 256 and above wrap, so 294 becomes 38 with bits 1, 2 and 5 set; a negative
            // value stays negative after % and makes Convert.ToByte throw OverflowException.
            iValue %= 256;

            bits = new BitArray(new byte[] { Convert.ToByte(iValue) });
            // A one-byte BitArray has eight bits, so every index is copied from it.
            for (int iBit = 0; iBit < abBits.Length; ++iBit)
            {
                if (iBit < bits.Count)
                {
                    abBits[iBit] = bits[iBit];
                }
                else
                {   // normalement cas non possible car : iValue %= 256;
                    abBits[iBit] = false; 
                }
            }
            return abBits;
        }
    }
}
