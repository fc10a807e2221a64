/*
 * Orders JMRI variables with plain CVs first by CV number, then those with a primary index, then
 * those that also have a secondary index, breaking ties by index values and then by bit mask.
 */
using System.Collections.Generic;

namespace LibDccDomain
{
    public class JmriVariableComparer : IComparer<JmriVariable>
    {
        private int CalculateScore(JmriVariable varItem)
        {
            // Example: plain CV 29 scores 29, CV 5 with a PI only scores 1005, and CV 5 with both
            // a PI and an SI scores 11005.
            int iScore = varItem.CV;
            if (varItem.PrimaryIndex != -1)
            {
                iScore += 1000;
            }
            if (varItem.SecondaryIndex != -1)
            {
                iScore += 10000;
            }
            return iScore;
        }

        public int Compare(JmriVariable x, JmriVariable y)
        {
            int iScore_X = CalculateScore(x);
            int iScore_Y = CalculateScore(y);
            int iResult;
            int[] iBitsX;
            int[] iBitsY;

            iResult = iScore_X - iScore_Y;
            if (iResult != 0)
            {
                return iResult;
            }
            // ces cas sont rares... mais possibles
            iResult = x.PrimaryIndex - y.PrimaryIndex;
            if (iResult != 0)
            {
                return iResult;
            }
            iResult = x.SecondaryIndex - y.SecondaryIndex;
            if (iResult != 0)
            {
                return iResult;
            }
            iBitsX = new int[1];
            x.BitUsed.CopyTo(iBitsX, 0);
            iBitsY = new int[1];
            y.BitUsed.CopyTo(iBitsY, 0);
            // The operands are reversed so that the variable with the larger bit mask sorts first.
            return iBitsY[0] - iBitsX[0];
        }
    }
}
