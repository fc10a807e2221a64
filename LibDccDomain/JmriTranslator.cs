/*
 * Translates text by collecting the dictionary keys that ContainsNoCase relates to the text,
 * choosing one key and replacing it, without regard to case, with its value. A value containing
 * ">>" works as a redirect: with the marker removed, it names another key, and GetFinalKey follows
 * such redirects until it reaches a plain value. The dictionary stays empty until
 * LoadDictionaryFromFile or the DictionaryJmriToFR setter fills it.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using ElviMex.Utils;

namespace LibDccDomain
{
    public class JmriTranslator : Singleton<JmriTranslator>
    {
        private Dictionary<string, string> _dicJmriToFrench;

        public JmriTranslator() : base()
        {
            _dicJmriToFrench = new Dictionary<string, string>();
        }

        /// <summary>
        /// Follows redirects recursively. If "A" maps to "&gt;&gt;B" and "B" maps to "bee",
        /// GetFinalKey("A") returns "B". A redirect naming an absent key throws
        /// KeyNotFoundException from the dictionary indexer.
        /// </summary>
        private string GetFinalKey(string strKey)
        {
            if (this._dicJmriToFrench[strKey].Contains(">>"))
            {
                return GetFinalKey(this._dicJmriToFrench[strKey].Replace(">>", ""));
            }
            else
            {
                return strKey;
            }
        }

        private string TranslateAndReplace(string strText, string strKey)
        {
            // Escaping the key makes it match literally. Doubling "$" in the replacement stops
            // Regex.Replace from reading it as a group reference. Every occurrence of the original
            // key is replaced with the final key's value, in any letter case.
            return Regex.Replace(strText, Regex.Escape(strKey), this._dicJmriToFrench[this.GetFinalKey(strKey)].Replace("$", "$$"), RegexOptions.IgnoreCase);
        }

        #region METHODE(S) DELEGUEE(S)
        public void LoadDictionaryFromFile(string strFilePath)
        {
            string strErrorMessageToDisplay;
            // The loader's error message is discarded; the whole dictionary is replaced by
            // whatever the loader returns.
            this._dicJmriToFrench = DALJmriTranslator.LoadDictionaryFromFile(strFilePath, out strErrorMessageToDisplay);
        }

        public string Translate(string text)
        {
            List<string> listKeyFound = new List<string>();
            int iIndex, iLength, iMinLength;

            // Make a first selection
            foreach (string strKey in this._dicJmriToFrench.Keys)
            {
                if (ElviMex.Utils.StringUtils.ContainsNoCase(strKey, text))
                {
                    listKeyFound.Add(strKey);
                }
            }

            // With no candidate keys, the text is returned unchanged; with exactly one, no length
            // comparison is needed.
            if (listKeyFound.Count == 0)
            {
                return text;
            }
            else if (listKeyFound.Count == 1)
            {
                return this.TranslateAndReplace(text, listKeyFound[0]);
            }

            // With more than one occurrence, get the less wide 
            iIndex = 0;
            iMinLength = int.MaxValue;
            for (int i = 0; i < listKeyFound.Count; i++)
            {
                iLength = Regex.Replace(text, Regex.Escape(listKeyFound[i]), "", RegexOptions.IgnoreCase).Length;
                if (iLength <= iMinLength)
                {
                    iMinLength = iLength;
                    iIndex = i;
                }
            }
            return this.TranslateAndReplace(text, listKeyFound[iIndex]);
        }
        #endregion

        #region ACCESSEURS
        public Dictionary<string, string> DictionaryJmriToFR { get { return this._dicJmriToFrench; } set { this._dicJmriToFrench = value; } }
        #endregion
    }
}
