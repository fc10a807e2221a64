/*
 * Describes one decoder model: its name, its input-voltage and motor-current limits kept as text,
 * its function count and its outputs. Text fields start as "?", the output list starts empty and
 * the function count starts at 0. ToString returns the name, so lists display it directly.
 */
using System.Collections.Generic;

namespace LibDccDomain
{
    public class JmriModel
    {
        #region ATTRIBUT(S) DE CLASSE
        private string _strName;
        private string _strMaxInputVolts;
        private string _strMaxMotorCurrent;
        private int _iNumFunctions;
        private List<JmriOutput> _listOutput;
        #endregion

        #region CONSTRUCTEUR(S)
        public JmriModel()
        {
            this._strName = "?";
            this._strMaxInputVolts = "?";
            this._strMaxMotorCurrent = "?";
            this._listOutput = new List<JmriOutput>();
        }
        #endregion

        #region METHODE(S) PUBLIQUE(S)
        public override string ToString()
        {
            return this._strName;
        }
        #endregion
        public string Name { get { return this._strName; } set { this._strName = value; } }
        public string MaxInputVolts { get { return this._strMaxInputVolts; } set { this._strMaxInputVolts = value; } }
        public string MaxMotorCurrent { get { return this._strMaxMotorCurrent; } set { this._strMaxMotorCurrent = value; } }
        public int NumberOfFunctions { get { return this._iNumFunctions; } set { this._iNumFunctions = value; } }
        public List<JmriOutput> ListOutput { get { return this._listOutput; } set { this._listOutput = value; } }

        #region PREDICATE(S)
        /// <summary>
        /// Delegates to StringUtils.ContainsNoCase, passing the searched name first and the model's
        /// name second. That argument order decides which string is tested against the other, so
        /// keep it when changing the call.
        /// </summary>
        public static System.Predicate<JmriModel> ByName(string modelName)
        {
            return delegate (JmriModel model)
            {
                return ElviMex.Utils.StringUtils.ContainsNoCase(modelName, model.Name);
            };
        }
        #endregion
    }
}
