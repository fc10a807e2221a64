namespace ElviMex.Utils
{
    /// <summary>
    /// Barre de progression fournie par l'appelant (chargement des fichiers)
    /// </summary>
    public interface IProgressBar
    {
        /// <summary>
        /// Plain integers; nothing enforces that Value lies between the bounds.
        /// </summary>
        int Value { get; set; }
        int MinimumValue { get; set; }
        int MaximumValue { get; set; }
    }
}
