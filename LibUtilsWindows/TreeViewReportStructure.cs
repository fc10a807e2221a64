/*
 * Holds one report entry shown in a tree. The title is fixed at construction, callers can change
 * the status through Status, and the detail messages form a list that can grow. The parameterless
 * constructor chains to the main one with an empty title, termError and no messages.
 */
using System.Collections.Generic;

namespace ElviMex.Utils
{
    /// <summary>
    /// Entrée d'un rapport affichable dans un arbre : un titre, un statut et ses messages de détail
    /// </summary>
    public class TreeViewReportStructure
    {
        #region ATTRIBUT(S) DE CLASSE
        private string _strTitle;
        private TreeViewReportStatus _status;
        private List<string> _listMessages;
        #endregion

        #region CONSTRUCTEUR(S)
        public TreeViewReportStructure() : this("", TreeViewReportStatus.termError)
        {
        }

        public TreeViewReportStructure(string title, TreeViewReportStatus status, params string[] messages)
        {
            this._strTitle = title;
            this._status = status;
            // The messages are copied into a new list, so adding to Messages leaves the caller's
            // array untouched.
            this._listMessages = new List<string>(messages);
        }
        #endregion

        #region ACCESSEURS
        public string Title { get { return this._strTitle; } }
        public TreeViewReportStatus Status { get { return this._status; } set { this._status = value; } }
        public List<string> Messages { get { return this._listMessages; } }
        #endregion
    }
}
