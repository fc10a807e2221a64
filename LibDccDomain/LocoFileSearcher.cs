/*
 * Searches loco files by words or by locomotive ID. A word search scores each file by adding, for
 * every word, the weight of each text field that the word matches. It then returns only the files
 * tied at the highest score, in input order. An ID search keeps the files whose derived ID equals
 * the requested number.
 */
using System.Collections.Generic;

namespace LibDccDomain
{
    public static class LocoFileSearcher
    {
        #region METHODE(S) DE CLASSE: METHODE(S) PUBLIQUE(S)
        /// <summary>
        /// Return a list of LocoFile according to a given search criterion
        /// </summary>
        /// <param name="listDccFile">List of LocoFile containing all LocoFiles in the main folder</param>
        /// <param name="strCriterion">Search criterion</param>
        /// <returns>List of DCCFile containing found LocoFiles</returns>
        public static List<LocoFile> ApplyResearch(List<LocoFile> listDccFile, string strCriterion)
        {
            // Keyed by LocoFile instance, and LocoFile does not override Equals or GetHashCode, so
            // lookups use reference identity. The same instance listed twice makes Add throw
            // ArgumentException.
            Dictionary<LocoFile, int> mapScoreByLocoFile = new Dictionary<LocoFile, int>();
            List<LocoFile> listLocoFileFound = new List<LocoFile>();

            // Split words which compose criterion to get words
            string[] astrToSearchInLocoFile = strCriterion.Split(new string[] { " " }, System.StringSplitOptions.RemoveEmptyEntries);

            // Build the dictionary [ key : LocoFile ; value : score ]
            int iScore;
            // Starting at 0, together with the check below, makes "nothing matched" return an
            // empty list instead of every file tied at 0.
            int iMaxScore = 0;
            foreach (LocoFile dccFileCurrent in listDccFile)
            {
                iScore = CalculateScore(dccFileCurrent, astrToSearchInLocoFile);
                mapScoreByLocoFile.Add(dccFileCurrent, iScore);

                if (iScore > iMaxScore)
                {
                    iMaxScore = iScore;
                }
            }

            // For each locoFile included in the dictionary...
            if (iMaxScore == 0)
            {
                return listLocoFileFound;
            }

            // Walks the input list rather than the dictionary, so results keep the caller's order.
            foreach (LocoFile locoFile in listDccFile)
            {
                // if LocoFile score is the higher ...
                if (mapScoreByLocoFile[locoFile] == iMaxScore)
                {
                    // The LocoFile is added into the returned list
                    listLocoFileFound.Add(locoFile);
                }
            }

            return listLocoFileFound;
        }

        /// <summary>
        /// Files with no derivable ID give an empty string and are skipped. Any other ID text is
        /// converted back to an int and compared with the requested value.
        /// </summary>
        public static List<LocoFile> ApplyResearch(List<LocoFile> listDccFile, int iID)
        {
            List<LocoFile> listLocoFileFound = new List<LocoFile>();
            string computedLocoFileId;

            foreach (LocoFile locoFileCurrent in listDccFile)
            {
                // Calculate LocoFile ID
                computedLocoFileId = locoFileCurrent.CalculatedStringIdFromCvList;
                if (!string.IsNullOrEmpty(computedLocoFileId))
                {
                    if (System.Convert.ToInt32(computedLocoFileId) == iID)
                    {
                        // LocoFile match with criterion ...
                        listLocoFileFound.Add(locoFileCurrent);
                    }
                }
            }
            return listLocoFileFound;
        }
        #endregion

        #region METHODE(S) DE CLASSE: METHODE(S) PRIVEE(S)
        /// <summary>
        /// Adds the per-word scores. For "BR 218", if "BR" matches Name (4) and LocomotiveType (3)
        /// and "218" matches only Name (4), the total is 11.
        /// </summary>
        private static int CalculateScore(LocoFile dccFile, string[] astrCriterion)
        {
            int iScore = 0;
            foreach (string strCriterion in astrCriterion)
            {
                iScore += CalculateScore(dccFile, strCriterion);
            }
            return iScore;
        }

        /// <summary>
        /// Field weights: Comment 1; time, author, locomotive maker, owner and decoder
        /// family-plus-maker 2 each; type 3; name 4. One word can therefore score at most 18.
        /// </summary>
        private static int CalculateScore(LocoFile dccFile, string strCriterion)
        {
            int iScore = 0;
            iScore += CalculateScore(dccFile.Comment, strCriterion, 1);
            iScore += CalculateScore(dccFile.LocomotiveTime, strCriterion, 2);
            iScore += CalculateScore(dccFile.Author, strCriterion, 2);
            iScore += CalculateScore(dccFile.LocomotiveManufacturer, strCriterion, 2);
            iScore += CalculateScore(dccFile.LocomotiveOwner, strCriterion, 2);
            // Family and maker are joined with no separator, so a word can match across the join;
            // null parts act as empty text.
            iScore += CalculateScore(dccFile.DccDecoderFamilyName + dccFile.DccDecoderManufacturer, strCriterion, 2);
            iScore += CalculateScore(dccFile.LocomotiveType, strCriterion, 3);
            iScore += CalculateScore(dccFile.Name, strCriterion, 4);

            return iScore;
        }

        /// <summary>
        /// Returns the full weight or nothing. A field counts once per word, however many times the
        /// word occurs in it. The match itself is ContainsNoCase with the word first, the field
        /// second and a true flag.
        /// </summary>
        private static int CalculateScore(string property, string criterion, int score)
        {
            if (ElviMex.Utils.StringUtils.ContainsNoCase(criterion, property, true))
            {
                return score;
            }
            return 0;
        }
        #endregion
    }
}
