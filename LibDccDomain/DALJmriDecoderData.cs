/*
 * Saves and restores a map of CV numbers to values as a text file: a "[DecoderData]" header line,
 * then one "CV<number>=<value>" line per entry. WriteFile writes that layout and ReadFile parses
 * it back, so the two must change together.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LibDccDomain
{
    public class DALJmriDecoderData
    {
        private const string UI_HEADER_FILE = "[DecoderData]";

        public DALJmriDecoderData()
        {

        }

        /// <summary>
        /// lecture fichier paramètre de l'UI
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        public Dictionary<int, int> ReadFile(string strFilePath)
        {
            Dictionary<int, int> result = new Dictionary<int, int>();

            // A missing file or a wrong first line gives null, while a valid header with no usable
            // lines gives an empty dictionary, so callers must tell null from empty.
            if (!System.IO.File.Exists(strFilePath))
            {
                return null;
            }

            string[] strLines = System.IO.File.ReadAllLines(strFilePath);
            if ((strLines.Length < 1) || (strLines[0] != UI_HEADER_FILE))
            {
                return null;
            }

            for (int i = 1; i < strLines.Length; i++)
            {
                string strLine = strLines[i];
                if (!strLine.Contains("="))
                {
                    continue;
                }
                try
                {
                    // Drops the two-character "CV" prefix that WriteFile writes, so "CV29=6"
                    // becomes "29=6" and adds key 29 with value 6.
                    strLine = strLine.Substring(2);
                    int iEqualPos = strLine.IndexOf("=");
                    string strKey = strLine.Substring(0, iEqualPos);
                    string strValue = strLine.Substring(iEqualPos + 1);
                    // A non-numeric part or a key already added throws, and the catch skips that
                    // line, so for a repeated CV the first line wins.
                    result.Add(Convert.ToInt32(strKey), Convert.ToInt32(strValue));
                }
                catch (Exception)
                {
                    continue;
                }
            }
            return result;
        }

        /// <summary>
        /// sauvegarde fichier paramètres de l'UI
        /// </summary>
        /// <param name="dicCvValues"></param>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        public bool WriteFile(Dictionary<int, int> dicCvValues, string strFilePath)
        {
            try
            {
                string[] strLines = new string[dicCvValues.Count + 1];
                strLines[0] = UI_HEADER_FILE;
                int iIndex = 1;
                // Lines follow the dictionary's enumeration order; any exception, including one
                // from an unwritable path, makes the method return false.
                foreach (int iKey in dicCvValues.Keys)
                {
                    strLines[iIndex++] = string.Format("CV{0}={1}", iKey, dicCvValues[iKey]);
                }
                System.IO.File.WriteAllLines(strFilePath, strLines);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
