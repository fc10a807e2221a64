/*
 * Holds one decoder definition: author, maker, family, version range, models, CV variables,
 * factory resets, index CVs and flags for standard speed curves and function mapping. Callers fill
 * the model and variable lists through their getters, because only the factory-reset list has a
 * setter. Lookups then go through GetCV and ContainsCV. Static predicates pick decoders from a
 * list by maker, family or model name. The family-with-models text is rebuilt from the current
 * model list on every read.
 */
using System.Collections.Generic;

namespace LibDccDomain
{
    public class JmriDccDecoder
    {
        #region ATTRIBUT(S) DE CLASSE
        private string _strAuthor;
        private string _strMfg;
        private string _strFamily;
        private int _iLowVersionID;
        private int _iHighVersionID;
        private List<JmriModel> _listModels;
        private List<JmriVariable> _listVariablesCV;
        private List<JmriFactReset> _listFactoryResets;
        /// <summary>
        /// The three nullable index fields use null for "not set"; the constructor assigns null to
        /// them explicitly.
        /// </summary>
        private int? _iPrimaryIndex;
        private int? _iSecondaryIndex;
        private bool? _indexedFirstCV;
        private bool _bStandardBasicSpeedCurve;
        private bool _bStandardSpeedCurve;
        private bool _bStandardMappingFunctions;
        /// <summary>
        /// -1 in this field means no first speed-table CV has been given; the constructor sets that
        /// value.
        /// </summary>
        private int _iFirstCvSpeedTable;
        #endregion

        #region CONSTRUCTEUR(S)
        public JmriDccDecoder()
        {
            this._listVariablesCV = new List<JmriVariable>();
            this._listModels = new List<JmriModel>();
            this._listFactoryResets = new List<JmriFactReset>();
            this._iPrimaryIndex = null;
            this._iSecondaryIndex = null;
            this._indexedFirstCV = null;
            this._bStandardBasicSpeedCurve = false;
            this._bStandardSpeedCurve = false;
            this._iFirstCvSpeedTable = -1;
            this._bStandardMappingFunctions = false;
        }
        #endregion

        #region METHODE(S) PRIVEE(S)
        /// <summary>
        /// Builds the family name plus a bracketed model hint. No models leaves the family
        /// unchanged. One model appends its full name, so family "F" with model "M" gives "F [ M
        /// ]". Several models append the result of FindCommonPrefix followed by "...", but only
        /// when that result is longer than one character; otherwise nothing is appended.
        /// </summary>
        private string BuildFamilyWithModelsInfo()
        {
            string strModelSupport = "";
            List<string> listModels = new List<string>();

            if (this._listModels.Count == 1)
            {
                strModelSupport = " [ " + this._listModels[0].Name + " ]";
            }  
            else if (this._listModels.Count > 1)
            {
                // Recherche si les noms des modèles sont similaires
                foreach (JmriModel model in this._listModels)
                {
                    listModels.Add(model.Name);
                }
                string strCommonPrefix = ElviMex.Utils.StringUtils.FindCommonPrefix(listModels);
                // A prefix of zero or one character is treated as carrying no useful common part,
                // so the hint is dropped.
                if (strCommonPrefix.Length > 1)
                {
                    strModelSupport = " [ " + strCommonPrefix + "... ]";
                }
                else
                {
                    strModelSupport = "";
                }

            }

            // If the family is null, string concatenation treats it as empty and only the model
            // hint is returned.
            return this._strFamily + strModelSupport;
        }
        #endregion

        #region OPERATEUR(S) DE CLASSE
        public string FilePath { get; set; }
        //
        public string Author { get { return this._strAuthor; } set { this._strAuthor = value; } }
        public string Manufacturer { get { return this._strMfg; } set { this._strMfg = value; } }
        public string Family { get { return this._strFamily; } set { this._strFamily = value; } }
        /// <summary>
        /// Computed on each read, so it always reflects the models in ListModels at that moment.
        /// </summary>
        public string FamilyWithModelsInfo { get { return BuildFamilyWithModelsInfo(); } }
        public int VersionLowID { get { return this._iLowVersionID; } set { this._iLowVersionID = value; } }
        public int VersionHighID { get { return this._iHighVersionID; } set { this._iHighVersionID = value; } }
        public int FirstCvForSpeedTable { get { return this._iFirstCvSpeedTable; } set { this._iFirstCvSpeedTable = value; } }
        /// <summary>
        /// No setter: the list created in the constructor is the instance that callers add
        /// variables to.
        /// </summary>
        public List<JmriVariable> ListVariablesCV { get { return this._listVariablesCV; } }
        public List<JmriModel> ListModels { get { return this._listModels; } }
        public List<JmriFactReset> ListFactoryResets { get { return this._listFactoryResets; } set { this._listFactoryResets = value; } }
        public int? PrimaryIndexCV { get { return this._iPrimaryIndex; } set { this._iPrimaryIndex = value; } }
        public int? SecondaryIndexCV { get { return this._iSecondaryIndex; } set { this._iSecondaryIndex = value; } }
        public bool? IndexedFirstCV { get { return this._indexedFirstCV; } set { this._indexedFirstCV = value; } }
        /// <summary>
        /// A fixed constant that is neither stored nor settable.
        /// </summary>
        public double CoefStepDuration { get { return 0.89; } }
        public bool StandardBasicSpeedCurve { get { return this._bStandardBasicSpeedCurve; } set { this._bStandardBasicSpeedCurve = value; } }
        public bool StandardSpeedCurve { get { return this._bStandardSpeedCurve; } set { this._bStandardSpeedCurve = value; } }
        public bool StandardMappingFunctions { get { return this._bStandardMappingFunctions; } set { this._bStandardMappingFunctions = value; } }
        #endregion

        #region METODE(S) DE CLASSE: METHODE(S) PUBLIQUE(S)

        /// <summary>
        /// Returns the first variable whose CV number matches, ignoring primary and secondary
        /// indices, so among indexed variables that share a CV, list order decides which one is
        /// returned. When nothing matches, it returns a fresh default variable carrying that
        /// number. That fresh variable is not added to the list, so changes made to it are not
        /// kept.
        /// </summary>
        public JmriVariable GetCV(int iCV)
        {
            JmriVariable cv = this._listVariablesCV.Find(JmriVariable.ByCvNumber(iCV));
            return (null == cv) ? new JmriVariable(iCV) : cv;
        }

        /// <summary>
        /// Uses the same CV-number-only match as GetCV, so an indexed variable also counts as
        /// containing its base CV.
        /// </summary>
        public bool ContainsCV(int iCV)
        {
            return null != this._listVariablesCV.Find(JmriVariable.ByCvNumber(iCV));
        }
        #endregion

        #region METODE(S) DE CLASSE: METHODE(S) PUBLIQUE(S) PUBLIC
        public override string ToString()
        {
            return this.Family;
        }
        #endregion

        #region METHODE(S) PREDICAT
        /// <summary>
        /// Both comparisons use string ==, which is ordinal and case-sensitive; a null maker
        /// matches only a null argument.
        /// </summary>
        public static System.Predicate<JmriDccDecoder> ByManufacturerAndFamily(string mfg, string family)
        {
            return delegate (JmriDccDecoder dccDecoder) { return ((dccDecoder.Manufacturer == mfg) && (dccDecoder.Family == family)); };
        }

        public static System.Predicate<JmriDccDecoder> ByFamily(string family)
        {
            return delegate (JmriDccDecoder dccDecoder) { return (dccDecoder.Family == family); };
        }

        /// <summary>
        /// True when at least one model satisfies JmriModel.ByName; matching rules come from that
        /// predicate.
        /// </summary>
        public static System.Predicate<JmriDccDecoder> ByModelName(string modelName)
        {
            return delegate (JmriDccDecoder dccDecoder) { return (dccDecoder.ListModels.Exists(JmriModel.ByName(modelName))); };
        }
        #endregion
    }
}
