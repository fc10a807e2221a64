/*
 * Holds a table as rows of strings in memory, then writes it as a semicolon-separated UTF-8 .csv
 * file. InitColumnsAndHeaders clears the table and makes the header the first row, so it must be
 * called before AddLine, or the added rows are lost.
 */
using System;
using System.IO;
using System.Text;
using LibDccDomain.Properties;
using System.Collections.Generic;

namespace LibDccDomain
{
    public class DALLocoFileList
    {
        private List<List<string>> _currentList;

        public DALLocoFileList()
        {
            _currentList = new List<List<string>>();
        }

        /// <summary>
        /// Every value, the last included, is followed by ';', so ["a","b"] becomes "a;b;".
        /// </summary>
        private string BuildLineWithValues(List<string> listValues)
        {
            string result = "";
            foreach (string strValue in listValues)
            {
                result += strValue + ";";
            }
            return result;
        }



        public void InitColumnsAndHeaders(params string[] astrTitle)
        {
            List<string> titles = new List<string>();
            foreach (string strTitle in astrTitle)
            {
                titles.Add(strTitle);
            }
            _currentList.Clear();
            _currentList.Add(titles);
        }

        public void AddLine(List<string> listValue)
        {
            // The caller's list is stored itself, not a copy, so later changes to it appear in the
            // saved file.
            _currentList.Add(listValue);
        }

        public void SaveList(string folderPath)
        {
            // The file name comes from resources, so each save to the same folder replaces the
            // previous export.
            string fullPath = Path.Combine(folderPath, Resources.dalLocoFileListExportFileName + ".csv");
            List<string> buffer = new List<string>();
            foreach(List<string> currentLineValues in _currentList)
            {
                buffer.Add(BuildLineWithValues(currentLineValues));
            }

            File.WriteAllLines(fullPath, buffer, Encoding.UTF8);
        }
    }
}
