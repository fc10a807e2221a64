/*
 * Pairs a factory-reset write, a DccAction built from a CV and a value with optional primary and
 * secondary indices, with a label that starts as "?". The predicate finds a reset that targets the
 * same full CV address as a given action.
 */
namespace LibDccDomain
{
    public class JmriFactReset
    {
        #region ATTRIBUT(S) DE CLASSE
        private string _strLabel;
        private DccAction _dccAction;
        #endregion

        #region CONSTRUCTEUR(S)
        public JmriFactReset(int iCV, int iValue)
        {
            this._strLabel = "?";
            this._dccAction = new DccAction(iCV, iValue);
        }

        public JmriFactReset(int iCV, int iPI, int iSI, int iValue)
        {
            this._strLabel = "?";
            this._dccAction = new DccAction(iCV, iPI, iSI, iValue);
        }
        #endregion

        #region OPERATEUR(S) DE CLASSE
        public string Label { get { return this._strLabel; } set { this._strLabel = value; } }
        public DccAction DccAction { get { return this._dccAction; } }
        #endregion

        #region PREDICAT(S)
        /// <summary>
        /// Compares only the CvAddressFull strings, so two resets on the same address match even
        /// when their written values differ.
        /// </summary>
        public static System.Predicate<JmriFactReset> ByCvAddressFull(DccAction dccAction)
        {
            return delegate (JmriFactReset reset) { return (reset.DccAction.CvAddressFull == dccAction.CvAddressFull); };
        }
        #endregion
    }
}
