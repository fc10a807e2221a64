/*
 * Reads and writes translation dictionaries stored as one key;value pair per line, with an
 * optional first line holding the version after the prefix. SaveDictionaryInFile always writes
 * that version line, so files it produces load back with their version.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace LibDccDomain
{
    public static class DALJmriTranslator
    {
        // Constantes
        private const string VERSION_PREFIX = "// Version ";

        // Méthodes publiques
        public static Dictionary<string, string> LoadDictionaryFromFile(string strFilePath, out string strFileVersion)
        {
            // "?" stays the reported version when the file is missing or its first line lacks the
            // prefix.
            strFileVersion = "?";
            if (!File.Exists(strFilePath))
            {
                return new Dictionary<string, string>();
            }

            // Chargement du fichier contenu dans un tableau de lignes
            string[] arrLines = File.ReadAllLines(strFilePath);

            // On décale le tableau si une ligne supplémentaire contient la version du fichier
            string[] arrLinesWithoutVersion;
            // Only the first line is checked for the version, and only when the file is not empty.
            if ((arrLines.Length > 0) && arrLines[0].Contains(VERSION_PREFIX))
            {
                arrLinesWithoutVersion = new string[arrLines.Length - 1];
                for (int i = 1; i < arrLines.Length; i++)
                {
                    arrLinesWithoutVersion[i - 1] = arrLines[i];
                }
                // The version is the text that follows the prefix's length, e.g. "// Version 1.2"
                // gives "1.2".
                strFileVersion = arrLines[0].Substring(VERSION_PREFIX.Length);
            }
            else
            {
                arrLinesWithoutVersion = new string[arrLines.Length];
                arrLines.CopyTo(arrLinesWithoutVersion, 0);
            }

            Dictionary<string, string> retour = new Dictionary<string, string>();
            foreach (string line in arrLinesWithoutVersion)
            {
                // The count of 2 splits only at the first ';', so "a;b;c" gives key "a" and value
                // "b;c", and a line with no ';' yields one part and is skipped.
                string[] keyValue = line.Split(new char[] { ';' }, 2);
                if (keyValue.Length > 1)
                {
                    // A key seen twice makes Add throw, so the whole load fails rather than
                    // keeping either value.
                    retour.Add(keyValue[0], keyValue[1]);
                }
            }

            return retour;
        }

        public static void SaveDictionaryInFile(Dictionary<string, string> dicTranslation, string strVersion, string strFilePath)
        {
            List<string> contenuFichier = new List<string>();
            contenuFichier.Add(VERSION_PREFIX + strVersion);
            foreach (string strKey in dicTranslation.Keys)
            {
                contenuFichier.Add(string.Format("{0};{1}", strKey, dicTranslation[strKey]));
            }
            // The whole file is overwritten with the version line followed by one line per pair,
            // in the dictionary's enumeration order.
            File.WriteAllLines(strFilePath, contenuFichier);
        }
    }
}
