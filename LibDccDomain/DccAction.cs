using System;

namespace LibDccDomain
{
    /// <summary>
    /// Action à envoyer à la centrale dcc
    ///     - lot de données à envoyer au programmer pour mettre à jour un CV de décodeur
    ///     - le type d'action sera définit par des classes dérivées
    ///     - les adresses des CV seront extraites du Variable.XML standard JMRI
    /// </summary>
    public class DccAction
    {
        /// <summary>
        /// adresse CV
        /// </summary>
        private int _iCV;
        /// <summary>
        /// adresse indexées du CV - Primary index
        /// PI = Simple-Precision - CV17 = 192 (min), CV18 = 0 (min)  
        /// </summary>
        private int? _iPI;
        /// <summary>
        /// adresse indexées du CV - Secondary index 
        /// PI = HIGH-Precision - CV17 = 192 (min), CV18 = 0 (min), CV31 = 0, CV32 = 0
        /// </summary>
        private int? _iSI;
        /// <summary>
        /// valeur à envoyer pour le CV
        /// </summary>
        private int _iValue;

        /// <summary>
        /// Cas simple CV
        /// </summary>
        /// <param name="iCV"></param>
        /// <param name="iValue"></param>
        public DccAction(int iCV, int iValue)
        {
            // A plain CV leaves PI and SI null, meaning not indexed.
            _iCV = iCV;
            _iPI = null;
            _iSI = null;
            _iValue = iValue;
        }

        /// <summary>
        /// Cas complet
        /// </summary>
        /// <param name="iCV"></param>
        /// <param name="iPI"></param>
        /// <param name="iSI"></param>
        /// <param name="iValue"></param>
        public DccAction(int iCV, int iPI, int iSI, int iValue)
        {
            _iCV = iCV;
            _iValue = iValue;
            // -1 is the "no index" sentinel. Any other value, including 0, is stored. A skipped
            // index stays null.
            if (iPI != -1)
            {
                _iPI = iPI;
            }
            if (iSI != -1)
            {
                _iSI = iSI;
            }
        }

        /// <summary>
        /// Cas avec string pour adresse complète
        /// </summary>
        /// <param name="strAddressFull"></param>
        /// <param name="iValue"></param>
        public DccAction(string strAddressFull, int iValue)
        {
            // CV, PI and SI all come from parsing the full address string.
            FillCvPiSiFromAddressFull(strAddressFull);
            _iValue = iValue;
        }

        #region PrivateMethodes

        /// <summary>
        /// permet de reconstruire l'adresse complète cv >> CV.PI.SI
        /// </summary>
        /// <returns></returns>
        private string BuildCvAddressFull()
        {
            return Utils.BuildCvAddressFull(_iCV, _iPI, _iSI);
        }

        /// <summary>
        /// utilisé en désérialisation XML
        /// </summary>
        /// <param name="strAddress"></param>
        private void FillCvPiSiFromAddressFull(string strAddress)
        {
            LibDccDomain.Utils.ExtractCvPiSiFromAddressFull(strAddress, out _iCV, out _iPI, out _iSI, true);
        }

        #endregion

        /// <summary>
        /// propriété CV 
        /// </summary>
        public int CvAddress { get { return _iCV; } }

        /// <summary>
        /// propriété adresse PI
        /// </summary>
        public int? PiAddress 
        {
            // Indexes can change after construction. The predicates below read them at call time,
            // not at creation.
            get { return _iPI; }
            set { _iPI = value; }
        }

        /// <summary>
        /// propriété adresse SI
        /// </summary>
        public int? SiAddress
        {
            get { return _iSI; }
            set { _iSI = value; }
        }

        /// <summary>
        /// propriété valeur CV
        /// </summary>
        public int CvValue 
        { 
            get { return _iValue; }
            set { _iValue = value; }
        }

        /// <summary>
        /// propriété adresse CV complète
        /// </summary>
        public string CvAddressFull
        {
            // Setting re-parses the string and overwrites CV, PI and SI. Getting rebuilds the
            // string from those fields.
            set { FillCvPiSiFromAddressFull(value); }
            get { return BuildCvAddressFull(); }
        }

        #region Methodes

        /// <summary>
        /// retourne vrai si dcc action équal iCvAddress(Predicate.Find)
        /// </summary>
        /// <param name="iCvAddress"></param>
        /// <returns></returns>
        public static Predicate<DccAction> ByCvAddress(int iCvAddress)
        {
            // Only the CV number is compared, and PI and SI are ignored. Find therefore returns
            // the first action with that CV, whatever its indexes.
            return dccAction => dccAction.CvAddress == iCvAddress;
        }

        /// <summary>
        /// retourne vrai si dcc action CV/PI/SI équal
        /// </summary>
        /// <param name="iCv"></param>
        /// <param name="iPi"></param>
        /// <param name="iSi"></param>
        /// <returns></returns>
        public static Predicate<DccAction> ByCvPiSiAddresses(int iCv, int? iPi, int? iSi)
        {
            return dccAction => 
            {
                bool fIsSame;
                fIsSame = dccAction.CvAddress == iCv;
                // null and -1 both mean "no index" here. This matches the sentinel used by the
                // four-argument constructor.
                fIsSame &= ((dccAction.PiAddress ?? -1) == (iPi ?? -1));
                fIsSame &= ((dccAction.SiAddress ?? -1) == (iSi ?? -1));
                return fIsSame;
            };
        }

        /// <summary>
        /// permet de trouver facilement en comparant le contenu des chaines
        /// car écriture Predicate<DccAction> non autorisée
        /// </summary>
        /// <param name="dccActionInput"></param>
        /// <returns></returns>
        public static Predicate<DccAction> ByCvAddressFull(DccAction dccActionInput)
        {
            // Compares the rebuilt address strings. Two actions with the same CV, PI and SI match
            // even when their values differ.
            return dccAction => dccAction.CvAddressFull == dccActionInput.CvAddressFull;
        }

        #endregion
    }
}
