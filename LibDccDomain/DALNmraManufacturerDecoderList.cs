/*
 * Loads the NMRA manufacturer list from a semicolon-separated file, building one NmraManufacturer
 * from the first three fields of each line; a missing file gives an empty list.
 */
using System;
using System.IO;
using System.Collections.Generic;

namespace LibDccDomain
{
    public class DALNmraManufacturerDecoderList
    {
        private readonly string _strFilePath;

        /// <summary>
        /// Only the path is kept; the file is read again on each LoadManufacturerList call.
        /// </summary>
        public DALNmraManufacturerDecoderList(string strFilePath)
        {
            this._strFilePath = strFilePath;
        }

        public List<NmraManufacturer> LoadManufacturerList()
        {
            if (!File.Exists(_strFilePath))
            {
                return new List<NmraManufacturer>();
            }

            string [] arrLines = File.ReadAllLines(_strFilePath);
            List<NmraManufacturer> retour = new List<NmraManufacturer>();
            foreach (string line in arrLines)
            {
                // A line with fewer than three fields, or any exception from the constructor, is
                // skipped silently, and fields beyond the third are ignored.
                try
                {
                    string[] values = line.Split(';');
                    NmraManufacturer manufacturer = new NmraManufacturer(values[0], values[1], values[2]);
                    retour.Add(manufacturer);
                }
                catch (Exception)
                {
                }
            }
            return retour;
        }

    }
}
