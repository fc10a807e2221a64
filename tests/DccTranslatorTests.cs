/*
 * Checks DccTranslator conversions in both directions between locomotive settings and CV writes,
 * along with the Utils helpers for CV addresses, bits and speed steps. Percentages are scaled into
 * the minimum and maximum of the decoder's variables, which is why DecoderWithRanges gives CV3 and
 * CV5 different ranges.
 */
using System.Collections.Generic;
using LibDccDomain;
using Xunit;

namespace Program.Tests
{
    public class DccTranslatorTests
    {
        private static JmriDccDecoder DecoderWithRanges()
        {
            JmriDccDecoder decoder = new JmriDccDecoder();
            decoder.ListVariablesCV.Add(new JmriVariable(3) { MinimumValue = 0, MaximumValue = 200 });
            decoder.ListVariablesCV.Add(new JmriVariable(5) { MinimumValue = 10, MaximumValue = 110 });
            return decoder;
        }

        [Fact]
        public void ShortAndLongAddressesGoToTheirCvsAndBack()
        {
            DccTranslator translator = new DccTranslator();
            // For short address 3 with CV29 at 0x26, CV1 gets 3 and CV29 becomes 0x06, so the 0x20
            // bit is cleared.
            List<DccAction> shortAddress = translator.TranslateLocomotiveID(3, 0x26);
            Assert.Equal(3, shortAddress.Find(DccAction.ByCvAddress(1)).CvValue);
            Assert.Equal(0x06, shortAddress.Find(DccAction.ByCvAddress(29)).CvValue);

            // Address 3000 splits into CV17 = 192 + 3000 / 256 = 203 and CV18 = 3000 % 256 = 184.
            // CV29 goes from 0x06 to 0x26 by gaining the 0x20 bit.
            List<DccAction> longAddress = translator.TranslateLocomotiveID(3000, 0x06);
            Assert.Equal(192 + 11, longAddress.Find(DccAction.ByCvAddress(17)).CvValue);
            Assert.Equal(3000 % 256, longAddress.Find(DccAction.ByCvAddress(18)).CvValue);
            Assert.Equal(0x26, longAddress.Find(DccAction.ByCvAddress(29)).CvValue);

            int iID;
            Assert.True(translator.InvertLocomotiveID(shortAddress, out iID));
            Assert.Equal(3, iID);
            Assert.True(translator.InvertLocomotiveID(longAddress, out iID));
            Assert.Equal(3000, iID);
            // A lone CV1 without CV29 is not enough to recover an address, and an ID above MAX_ID
            // yields no actions at all.
            Assert.False(translator.InvertLocomotiveID(new List<DccAction> { new DccAction(1, 3) }, out iID));
            Assert.Empty(translator.TranslateLocomotiveID(DccTranslator.MAX_ID + 1, 0));
        }

        [Fact]
        public void PercentagesFollowTheCvRangeOfTheDecoder()
        {
            DccTranslator translator = new DccTranslator(DecoderWithRanges());
            // CV3 spans 0..200, so 50 percent gives 100, and the inverse maps 100 back to 50.
            DccAction acceleration = translator.TranslateAccelerationStepInterval(50);
            Assert.Equal(3, acceleration.CvAddress);
            Assert.Equal(100, acceleration.CvValue);
            int iPercentage;
            Assert.True(translator.InvertAccelerationStepInterval(new List<DccAction> { acceleration }, out iPercentage));
            Assert.Equal(50, iPercentage);

            // CV2 et CV6 absents du décodeur : seul CV5 est écrit
            List<DccAction> curve = translator.TranslateBasicSpeedCurve(10, 50, 30);
            // CV5 spans 10..110, so a maximum of 50 percent gives 10 + 50% of 100 = 60. The
            // inverse reports -1 for the minimum and the average, which have no CV here.
            Assert.Single(curve);
            Assert.Equal(60, curve[0].CvValue);
            int iMin, iMax, iAverage;
            Assert.True(translator.InvertBasicSpeedCurve(curve, out iMin, out iMax, out iAverage));
            Assert.Equal(new[] { -1, 50, -1 }, new[] { iMin, iMax, iAverage });
        }

        [Fact]
        public void OptionByteAndCvAddressesAndSpeedSteps()
        {
            DccTranslator translator = new DccTranslator();
            // Index 0 of the flag array is bit 0, so flags 1, 2 and 5 give 2 + 4 + 32 = 0x26.
            DccAction cv29 = translator.TranslateCvOptionByte(new[] { false, true, true, false, false, true, false, false }, 29);
            Assert.Equal(0x26, cv29.CvValue);
            Assert.Equal(new[] { false, true, true, false, false, true, false, false }, translator.InvertTranslationCvOptionByte(0x26));

            int iCV;
            int? iPI, iSI;
            // When the last argument is false, the full address is read as primary index,
            // secondary index, then CV, and BuildCvAddressFull writes it back in the same order.
            Utils.ExtractCvPiSiFromAddressFull("16.257.3", out iCV, out iPI, out iSI, false);
            Assert.Equal(new int?[] { 3, 16, 257 }, new int?[] { iCV, iPI, iSI });
            Assert.Equal("16.257.3", Utils.BuildCvAddressFull(3, 16, 257, false));
            Assert.True(Utils.IsIndexedVariableCV(new DccAction("3.16", 1).CvAddressFull));
            Assert.True(DccAction.ByCvPiSiAddresses(3, 16, null)(new DccAction(3, 16, -1, 0)));
            Assert.False(DccAction.ByCvPiSiAddresses(3, 17, null)(new DccAction(3, 16, -1, 0)));
            Assert.False(DccAction.ByCvPiSiAddresses(3, 16, null)(new DccAction(3, 0)));

            System.Collections.BitArray bits = new System.Collections.BitArray(8);
            bits[2] = true;
            // Setting index 2 counts as bit 5, worth 32, and prints as the third character from
            // the left. So BitArray index 0 stands for the most significant bit.
            Assert.Equal(5, Utils.GetFirstBitUsedIndex(bits));
            Assert.Equal(32, Utils.GetCvValueForFirstBitUsed(bits));
            Assert.Equal("00100000", Utils.BuildStringByte(bits));
            Assert.Equal(14, Utils.CalculateSpeedStep(50, SpeedSteps.Steps28));
            Assert.Equal(50.0, Utils.CalculateSpeedPercentage(63, SpeedSteps.Steps128));
        }
    }
}
