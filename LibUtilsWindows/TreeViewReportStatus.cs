namespace ElviMex.Utils
{
    /// <summary>
    /// Statut d'une entrée de rapport affichée dans un arbre
    /// </summary>
    public enum TreeViewReportStatus
    {
        /// <summary>
        /// As the first member, this is the enum's default value.
        /// </summary>
        termError,
        withDetails,
        ERROR,
        FATALERROR,
        Warning
    }
}
