using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace ElviMex.Utils
{
    /// <summary>
    /// Outils de traitement des chaînes de caractères
    /// </summary>
    public static class StringUtils
    {
        #region METHODE(S) PRIVEE(S)
        /// <summary>
        /// FormD splits an accented letter into the base letter plus a combining mark, so dropping
        /// the marks turns "é" into "e".
        /// </summary>
        private static string RemoveAccents(string strText)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in strText.Normalize(NormalizationForm.FormD))
            {
                if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                    sb.Append(c);
            }
            return sb.ToString();
        }
        #endregion

        #region METHODE(S) PUBLIQUE(S)
        /// <summary>
        /// Vrai si strText contient strToFind, sans tenir compte de la casse (ni des accents si demandé)
        /// </summary>
        public static bool ContainsNoCase(string strToFind, string strText, bool bIgnoreAccents)
        {
            // Gives false instead of throwing when either argument is null.
            if (strText == null || strToFind == null)
                return false;
            if (bIgnoreAccents)
            {
                strToFind = RemoveAccents(strToFind);
                strText = RemoveAccents(strText);
            }
            // Invariant uppercase keeps the result independent of the current culture.
            return strText.ToUpperInvariant().Contains(strToFind.ToUpperInvariant());
        }

        public static bool ContainsNoCase(string strToFind, string strText)
        {
            return ContainsNoCase(strToFind, strText, false);
        }

        /// <summary>
        /// Retourne le plus long préfixe commun à toutes les chaînes
        /// </summary>
        public static string FindCommonPrefix(List<string> listStrings)
        {
            // An empty list gives an empty prefix; a null list throws. "CV17", "CV1", "CV29" give
            // "CV".
            if (listStrings.Count == 0)
                return "";
            string strPrefix = listStrings[0];
            foreach (string str in listStrings)
            {
                int i = 0;
                while (i < strPrefix.Length && i < str.Length && strPrefix[i] == str[i])
                    i++;
                strPrefix = strPrefix.Substring(0, i);
            }
            return strPrefix;
        }

        /// <summary>
        /// Retire d'un nom de fichier les caractères non autorisés
        /// </summary>
        public static string RemoveInvalidFileNameChars(string strFileName)
        {
            // Splitting on every invalid character and joining the pieces drops those characters:
            // "a:b?c" becomes "abc".
            return string.Concat(strFileName.Split(Path.GetInvalidFileNameChars()));
        }
        #endregion
    }
}
