namespace ElviMex.Utils
{
    /// <summary>
    /// Classe de base d'un singleton : une seule instance de T, créée au premier accès
    /// </summary>
    public class Singleton<T> where T : class, new()
    {
        #region ATTRIBUT(S) DE CLASSE
        /// <summary>
        /// Built once per T by the type initializer; T's public constructor still allows other
        /// instances.
        /// </summary>
        private static readonly T _instance = new T();
        #endregion

        #region ACCESSEURS
        public static T Instance { get { return _instance; } }
        #endregion
    }
}
