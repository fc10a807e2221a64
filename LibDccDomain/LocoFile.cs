/*
 * Holds one locomotive record: descriptive text fields, a status, the chosen decoder maker, family
 * and model, and the list of DCC actions to write. The locomotive ID is not stored. Each read of
 * either ID property builds a new DccTranslator and derives the ID from the current action list.
 * The text form is empty when no ID can be derived, and the numeric form is -1. Clone copies
 * members shallowly, so the copy and the original share one action list and one index array.
 */
using System;
using System.Collections.Generic;

namespace LibDccDomain
{
    public class LocoFile : ICloneable
    {
        #region ATTRIBUTE(S) DE CLASSE
        private string _strName;
        private string _strAuthor;
        private string _strComment;
        private string _strImgFileName;
        private LocoStatus _status;
        private string _strLocoType;
        private string _strLocoTime;
        private string _strLocoMfg;
        private string _strLocoOwner;
        private string _strLocoMaxSpeed;
        private string _strCreationDate;
        private string _strDccDecoderManufacturer;
        private string _strDccDecoderFamily;
        private string _strDccDecoderModel;
        /// <summary>
        /// A two-slot array, both slots null at construction, that no member of this type reads or
        /// writes afterwards.
        /// </summary>
        private int?[] _aiCvIndices;
        private List<DccAction> _listDccActions;
        private string _strFileFileName;
        #endregion

        #region CONSTRUCTEUR(S)
        public LocoFile()
        {
            this._listDccActions = new List<DccAction>();
            this._aiCvIndices = new int?[2];
            // Status starts as Undefined; every text field starts as null.
            this._status = LocoStatus.Undefined;
        }
        #endregion

        #region OPERATEUR(S) DE CLASSE
        public string Name { get { return this._strName; } set { this._strName = value; } }
        public string FileFileName { get { return this._strFileFileName; } set { this._strFileFileName = value; } }
        public string Author { get { return this._strAuthor; } set { this._strAuthor = value; } }
        public string Comment { get { return this._strComment; } set { this._strComment = value; } }
        public string ImageFileName { get { return this._strImgFileName; } set { this._strImgFileName = value; } }
        public LocoStatus Status { get { return this._status; } set { this._status = value; } }
        public string LocomotiveType { get { return this._strLocoType; } set { this._strLocoType = value; } }
        public string LocomotiveTime { get { return this._strLocoTime; } set { this._strLocoTime = value; } }
        public string LocomotiveManufacturer { get { return this._strLocoMfg; } set { this._strLocoMfg = value; } }
        public string LocomotiveOwner { get { return this._strLocoOwner; } set { this._strLocoOwner = value; } }
        public string LocomotiveMaxSpeed { get { return this._strLocoMaxSpeed; } set { this._strLocoMaxSpeed = value; } }
        public string DccDecoderManufacturer { get { return this._strDccDecoderManufacturer; } set { this._strDccDecoderManufacturer = value; } }
        public string DccDecoderFamilyName { get { return this._strDccDecoderFamily; } set { this._strDccDecoderFamily = value; } }
        public string DccDecoderModel { get { return this._strDccDecoderModel; } set { this._strDccDecoderModel = value; } }
        public List<DccAction> DccActionsList { get { return this._listDccActions; } set { this._listDccActions = value; } }
        public string CreationDate { get { return this._strCreationDate; } set { this._strCreationDate = value; } }

        /// <summary>
        /// Formats the local current time as day/month/year with a 24-hour clock. In a .NET custom
        /// format, "/" and ":" become the current culture's date and time separators, so the stored
        /// text can differ between machines.
        /// </summary>
        public void SetCreationDate()
        {
            this._strCreationDate = string.Format("{0:dd/MM/yyyy HH:mm:ss}", DateTime.Now);
        }

        /// <summary>
        /// Recomputed from the action list on every read; nothing is cached.
        /// </summary>
        public string CalculatedStringIdFromCvList
        {
            get
            {
                DccTranslator translator = new DccTranslator();
                int iCalculatedValue;
                if (translator.InvertLocomotiveID(this._listDccActions, out iCalculatedValue))
                {
                    return iCalculatedValue.ToString();
                }
                else
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Gives the same derivation as the text form, but returns -1 in place of an empty string
        /// when no ID can be derived.
        /// </summary>
        public int CalculatedIdFromCvList
        {
            get
            {
                DccTranslator translator = new DccTranslator();
                int iCalculatedValue;
                if (translator.InvertLocomotiveID(this._listDccActions, out iCalculatedValue))
                {
                    return iCalculatedValue;
                }
                else
                {
                    return -1;
                }
            }
        }
        #endregion

        #region ICloneable Membres

        /// <summary>
        /// MemberwiseClone copies references, so adding an action to the clone's DccActionsList
        /// also changes the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }
        #endregion
    }
}
