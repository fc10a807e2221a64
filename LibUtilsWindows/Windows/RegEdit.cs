using System;
using System.Collections.Generic;
using System.Windows;
using Microsoft.Win32;
using System.Security.Cryptography;
using System.IO;
using System.Text;


namespace ElviMex.Utils.Windows
{
    /// <summary>
    /// Maps enum members to values under HKEY_CURRENT_USER, below the primary key and then the app
    /// name. Each member must be registered with AddRegData first; otherwise GetKeyValue and
    /// SetKeyValue show an error box and return false.
    /// </summary>
    public class RegEdit
    {
        private const string STR_KEY_UNKNOWN = "Key unknown";										
        private const string STR_PRIMARY_KEY = @"Software\QuareVan\";				
        private const string STR_ERR_NOT_FOUND_MSG = "Un paramètre n'est pas défini en base de registre. Une valeur par défaut lui sera affectée...";										
        private const string STR_ERR_NOT_FOUND_TITLE = "Paramètre introuvable en base de registre";
        private const string STR_ERR_KEY_MSG = "Erreur interne à la classe RegEdit :\nEnumération de clef inexistante";
        private const string STR_ERR_TYPE_MSG = "Erreur interne à la classe RegEdit :\nLe Type demandé ne correspond pas au Type de la clef";
        private const string STR_ERR_TITLE = "Oups...";
        private const string STR_ERR_LOW_LVL = "Erreur de lecture dans la base de registre !";
        /// <summary>
        /// DES takes exactly 8 key bytes, so this constant must stay 8 ASCII characters; it also
        /// serves as the IV. Changing it makes values encoded earlier unreadable.
        /// </summary>
        private const string STR_SECRET_KEY = "CHANGEME";


        private List<RegData> _ListRegData;
        private string _strAppNameKey;
        private string _strPrimaryKey;

        /// <summary>
        ///     Constructeur standard
        /// </summary>
        /// <param name="strAppProductName">
        ///     Nom du produit
        ///     Doit également être le chemin de la clef racine sous 'HKEY_CURRENT_USER\Software'
        /// </param>
        /// <see cref="Add"/>
        /// <see cref="GetKeyValue"/>
        /// <see cref="SetKeyValue"/>
        public RegEdit(string strAppProductName)
            : this(strAppProductName, STR_PRIMARY_KEY)
        {
        }

        /// <summary>
        ///     Constructeur spécifique
        /// </summary>
        /// <param name="strAppProductName">
        ///     Nom du produit
        ///     Doit également être le chemin de la clef racine sous 'HKEY_CURRENT_USER\Software'
        /// </param>
        /// <param name="strPrimaryKey">
        ///     Chemin de la racine principale, sous 'HKEY_CURRENT_USER\Software'
        ///     Permet de changer le nom de la racine principale sous 'HKEY_CURRENT_USER\Software'. Elle est par défaut sous
        ///         'HKEY_CURRENT_USER\Software\QuareVan'
        /// </param>
        /// <see cref="Add"/>
        /// <see cref="GetKeyValue"/>
        /// <see cref="SetKeyValue"/>
        public RegEdit(string strAppProductName, string strPrimaryKey)
        {
            _ListRegData = new System.Collections.Generic.List<RegData>();
            // No separator is added between the primary key and the app name, so strPrimaryKey
            // must end with "\". For example, "Software\Vendor\" and "App" give
            // "Software\Vendor\App\".
            _strPrimaryKey = strPrimaryKey;
            _strAppNameKey = strAppProductName + "\\";
        }

        /// <summary>
        ///     Retourne la donnée {structure RegData} associée à une clef de registre
        /// </summary>
        /// <param name="regKey">
        ///     Enumération de la clef
        /// </param>
        /// <returns>
        ///     La donnée associée si elle a été trouvée, null sinon
        /// </returns>
        private RegData GetRegData(Enum regKey)
        {
            bool bFind = false;
            int i = 0;
            while (i < _ListRegData.Count && !bFind)
            {
                // Enum.Equals also compares the enum type, so members of different enums with the
                // same number never match. If a key is registered twice, the first registration
                // wins.
                if (_ListRegData[i].pKeyID.Equals(regKey))
                {
                    bFind = true;
                }
                else
                {
                    i++;
                }
            }
            if (bFind)
                return _ListRegData[i];
            else
                return null;
        }

        /// <summary>
        ///     Sépare le chemin d'une clef du nom de la clef
        /// </summary>
        /// <param name="strPathKey">
        ///     Chemin d'une clef sous 'HKEY_CURRENT_USER\Software'
        ///          + racine application
        ///     Exemple : 
        ///         Soft/Gest_Cies, : la clef a lire ou écrire est 'Software/Gest_Cies/(valeur par défaut)'
        ///                                 dans la ruche 'HKEY_CURRENT_USER'
        /// </param>
        /// <param name="strPath">
        ///     Corresponds au chemin placé avant le nom de la clef. Ici : 'Software/Gest_Cies'
        /// </param>
        /// <param name="strNameKey">
        ///     Nom de la clef sans son chemin. Ici : ''
        /// </param>
        private void SplitPathKey(string strPathKey, out string strPath, out string strNameKey)
        {
            // Only the last backslash separates: "Window\Size\Width" gives path "Window\Size" and
            // name "Width". With no backslash the path is empty and the whole string is the name.
            int i = strPathKey.LastIndexOf("\\");
            if (i == -1)
            {
                strPath = "";
                strNameKey = strPathKey;
            }
            else
            {
                strPath = strPathKey.Substring(0, i);
                strNameKey = strPathKey.Substring(i + 1);
            }
        }

        /// <summary>
        ///     Convertit un booléen en string
        /// </summary>
        /// <param name="bValue">
        ///     Valeur de type booléen
        /// </param>
        private string ConvertBoolToStr(bool bValue)
        {
            string strValue;
            if (bValue == true)
                strValue = "True";
            else if (bValue == false)
                strValue = "False";
            else
                strValue = "Unknown";
            return strValue;
        }

        /// <summary>
        ///     Lecture de la base de registre
        /// </summary>
        /// <param name="strPathKey">
        ///     Chemin d'une clef sous 'HKEY_CURRENT_USER\Software'
        ///         exemple : Soft/Gest_Cies, : la clef a lire ou écrire est 'Software/Gest_Cies/(valeur par défaut)'
        ///                                     dans la ruche 'HKEY_CURRENT_USER'
        /// </param>
        /// <param name="objValue">
        ///     Valeur lue dans la base de registre. 
        ///     !!!! ATTENTION, PEU FIABLE POUR DES BOOLEENS !!!
        ///     !!!! ATTENTION, CONVERSION FORCEE EN NOMBRE ENTIER (Int64) POUR DES CHIFFRES !!!
        /// </param>
        /// <returns>
        ///     True si la valeur a été trouvée
        ///     False sinon
        /// </returns>
        private bool ReadValue(string strPathKey, out object objValue)
        {
            bool bSucceed;
            //Décompose le chemin de la clef passé en paramètre
            string strPath, strNameKey;
            SplitPathKey(strPathKey, out strPath, out strNameKey);

            //Conversion en object RegistryKey codées en dur
            RegistryKey currentUser_HKEY = Registry.CurrentUser;
            // A missing key and a missing value both give false with objValue null. Values come
            // back as stored: int for a DWORD, string for text.
            RegistryKey Soft = currentUser_HKEY.OpenSubKey(_strPrimaryKey + _strAppNameKey + strPath, true);

            if (Soft == null)
            {
                objValue = null;
                bSucceed = false;
            }
            else
            {
                //Lecture de la base de registre
                objValue = Soft.GetValue(strNameKey);
                if (objValue == null)
                {
                    bSucceed = false;
                }
                else
                {
                    bSucceed = true;
                } //Fin if (objValue == null)

                //Fermeture de l'objet RegistryKey partiel
                Soft.Close();

            } //Fin if null

            //Fermeture de l'objet RegistryKey générale
            currentUser_HKEY.Close();

            return bSucceed;
        }

        /// <summary>
        ///     Ecriture dans la base de registre
        /// </summary>
        /// <param name="strPathKey">
        ///     Chemin d'une clef sous 'HKEY_CURRENT_USER\Software'
        ///         exmple: Soft/Gest_Cies, : la clef a lire ou écrire est 'Software/Gest_Cies/(valeur par défaut)'
        ///                                     dans la ruche 'HKEY_CURRENT_USER'
        /// </param>
        /// <param name="objValue">
        ///     Valeur à écrire dans la base de registre
        /// </param>
        private void WriteValue(string strPathKey, object objValue)
        {
            //Décompose le chemin de la clef passé en paramètre
            string strPath, strNameKey;
            // SetValue stores an int as a DWORD and a string as text. A bool, long or double is
            // stored as its ToString text, which ManageSpecialConversion parses back on reading.
            SplitPathKey(strPathKey, out strPath, out strNameKey);

            //Conversion en object RegistryKey codées en dur
            RegistryKey currentUser_HKEY = Registry.CurrentUser;
            RegistryKey Soft = currentUser_HKEY.OpenSubKey(_strPrimaryKey + _strAppNameKey + strPath, true);

            // CreateSubKey builds every missing level of the path. Its handle is closed at once,
            // so the key is opened again with write access.
            if (Soft == null)
            {
                currentUser_HKEY.CreateSubKey(_strPrimaryKey + _strAppNameKey + strPath).Close();
                Soft = currentUser_HKEY.OpenSubKey(_strPrimaryKey + _strAppNameKey + strPath, true);
            }

            //Ecriture dans la base de registre
            Soft.SetValue(strNameKey, objValue);
            Soft.Close();

            //Fermeture de l'objet RegistryKey générale
            currentUser_HKEY.Close();
        }

        /// <summary>
        /// Turns text read from the registry back into the requested type. Only "true", ignoring
        /// case, gives a true bool; anything else, null included, gives false. long and double go
        /// through Convert with the current culture, and null gives 0. Other types pass through
        /// unchanged, so an int key must hold a DWORD.
        /// </summary>
        private void ManageSpecialConversion(Type type, ref object objValue)
        {
            if (type == typeof(bool))
            {
                // The cast needs text or null; that is why GetKeyValue turns a bool default into
                // "True" or "False".
                if (String.Compare((string)objValue, "true", true) == 0)
                {
                    objValue = true;
                }
                else
                {
                    objValue = false;
                }
            }

            if (type == typeof(long))
            {
                objValue = Convert.ToInt64(objValue);
            }

            if (type == typeof(double))
            {
                objValue = Convert.ToDouble(objValue);
            }
        }

        public static string EncodeValue(string strValue)
        {
            // WriteLine appends a line break that ReadLine in DecodeValue strips, so the two
            // methods must stay paired.
            DESCryptoServiceProvider oDES = new DESCryptoServiceProvider();
            oDES.Key = Encoding.ASCII.GetBytes(STR_SECRET_KEY);
            oDES.IV = Encoding.ASCII.GetBytes(STR_SECRET_KEY);

            MemoryStream oMemStream = new MemoryStream();
            CryptoStream oCryptoStream = new CryptoStream(oMemStream, oDES.CreateEncryptor(), CryptoStreamMode.Write);
            StreamWriter oStreamWriter = new StreamWriter(oCryptoStream);

            oStreamWriter.WriteLine(strValue);
            oStreamWriter.Close();
            oCryptoStream.Close();

            byte[] btFinalValue = oMemStream.ToArray();
            oMemStream.Close();

            // The cipher bytes, a multiple of 8 in length, are packed two per char. DecodeValue
            // unpacks them with the same encoding.
            return Encoding.BigEndianUnicode.GetString(btFinalValue);
        }

        public static string DecodeValue(string strCryptedValue)
        {
            byte[] btValue = Encoding.BigEndianUnicode.GetBytes(strCryptedValue);

            DESCryptoServiceProvider oDES = new DESCryptoServiceProvider();
            oDES.Key = Encoding.ASCII.GetBytes(STR_SECRET_KEY);
            oDES.IV = Encoding.ASCII.GetBytes(STR_SECRET_KEY);

            MemoryStream oMemStream = new MemoryStream(btValue);
            CryptoStream oCryptoStream = new CryptoStream(oMemStream, oDES.CreateDecryptor(), CryptoStreamMode.Read);
            StreamReader oStreamReader = new StreamReader(oCryptoStream);

            string strFinalValue = oStreamReader.ReadLine();
            oStreamReader.Close();
            oCryptoStream.Close();
            oMemStream.Close();

            return strFinalValue;
        }

        /// <summary>
        /// Lists the subkeys of the default primary key, never a custom one passed to the
        /// constructor. Returns an empty list when that key is missing.
        /// </summary>
        public static List<string> GetQuareVanKeys()
        {
            RegistryKey primaryKey = Registry.CurrentUser.OpenSubKey(STR_PRIMARY_KEY, true);
            List<string> ListSubKeys = new List<string>();
            if (primaryKey == null)
            {
                return ListSubKeys;
            }
            string[] strArraySubKeys = primaryKey.GetSubKeyNames();
            primaryKey.Close();
            foreach (var subkey in strArraySubKeys)
            {
                ListSubKeys.Add(subkey);
            }
            return ListSubKeys;
        }

        /// <summary>
        ///     Ajoute une information en base de registre
        /// </summary>
        /// <param name="regKey">
        ///     Enumeration de la clef de registre à ajouter
        /// </param>
        /// <param name="strKeyPath">
        ///     Chemin de la clef à ajouter
        /// </param>
        /// <param name="objDefValue">
        ///     Valeur par défaut de la clef à ajouter
        /// </param>
        /// <param name="bShowMsg">
        ///     TRUE si on désire que le programme montre le message box d'erreur générique
        /// </param>
        /// <remarks>
        ///     La valeur par défaut va également servir à détecter le Type à convertir lors de la récupération de la data
        /// </remarks>
        protected void AddRegData(Enum regKey, string strKeyPath, object objDefValue, bool bShowMsg)
        {
            // The runtime type of objDefValue becomes the only type accepted for reads and writes
            // of this key, so a default of 10, an int, rejects a long.
            RegData oRegData = new RegData(regKey, strKeyPath, objDefValue, bShowMsg);
            _ListRegData.Add(oRegData);
        }
        protected void AddRegData(Enum regKey, string strKeyPath, object objDefValue)
        {
            this.AddRegData(regKey, strKeyPath, objDefValue, false);
        }
        protected void AddRegData(Enum regKey, object objDefValue)
        {
            // Uses the member name as the value name directly under the app key: a member Width is
            // stored in value "Width".
            this.AddRegData(regKey, Enum.GetName(regKey.GetType(), regKey), objDefValue, false);
        }

        /// <summary>
        ///     Retourne la valeur associée à une enumération
        /// </summary>
        /// <param name="key">
        ///     Enumération
        /// </param>
        /// <param name="objValue">
        ///     Valeur associée à l'enumération. Attention pour ce cas, pas de conversion de données
        /// </param>
        /// <param name="ValueType">
        ///     Type voulu pour la valeur
        /// </param>
        /// <returns>
        ///     True: ok
        ///     False: En cas d'erreur sur la récupération de la clef
        ///          Fonctionne aussi avec des boolés : False = false
        /// </returns>
        protected bool GetKeyValue(Enum key, out object objValue, Type ValueType)
        {
            objValue = null;
            bool bSucceed;

            //Recherche dans la liste des objets de base de registre
            RegData oRegData = GetRegData(key);

            // The requested type must equal the type of the registered default exactly. On a
            // mismatch or an unknown key a modal error box is shown and objValue stays null.
            if (oRegData != null)
            {
                //Récupère l'info en base de registre
                if (ValueType == oRegData.pValueType)
                {
                    // A registered key with nothing stored returns false but still hands back the
                    // default. The message appears only if the key was registered with bShowMsg.
                    if (ReadValue(oRegData.pKeyPath, out objValue) == true)
                    {
                        bSucceed = true;
                    }
                    else
                    {
                        objValue = oRegData.pDefValue;
                        bSucceed = false;

                        //Création d'un message d'erreur personnalisé
                        string strErrMsg;
                        // Int32 and Int64 defaults are widened to long only to build the message
                        // text.
                        if (oRegData.pValueTypeCode == TypeCode.Int32 || oRegData.pValueTypeCode == TypeCode.Int64)
                        {
                            long nValue;
                            if (oRegData.pValueTypeCode == TypeCode.Int32)
                                nValue = (int)oRegData.pDefValue;
                            else
                                nValue = (long)oRegData.pDefValue;

                            strErrMsg = STR_ERR_NOT_FOUND_MSG + "\n\nNom : " + oRegData.pKeyPath + "\nValeur : " + nValue.ToString();
                        }
                        else if (oRegData.pValueTypeCode == TypeCode.String)
                        {
                            string strValue = (string)oRegData.pDefValue;
                            strErrMsg = STR_ERR_NOT_FOUND_MSG + "\n\nNom : " + oRegData.pKeyPath + "\nValeur : " + strValue;
                        }
                        else if (oRegData.pValueTypeCode == TypeCode.Boolean)
                        {
                            string strValue = ConvertBoolToStr((bool)oRegData.pDefValue);
                            strErrMsg = STR_ERR_NOT_FOUND_MSG + "\n\nNom : " + oRegData.pKeyPath + "\nValeur : " + strValue;
                            // The bool default is handed back as text so it goes through the same
                            // parsing as a value read from the registry.
                            objValue = strValue;
                        }
                        else
                        {
                            strErrMsg = STR_ERR_NOT_FOUND_MSG + "\n\nNom : " + oRegData.pKeyPath + "\nErreur de type...";
                        }

                        //Affiche un message d'erreur
                        if (oRegData.pShowMsg == true)
                        {
                            System.Windows.MessageBox.Show(strErrMsg, RegEdit.STR_ERR_NOT_FOUND_TITLE, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Asterisk);
                        }
                    }
                }
                else
                {
                    bSucceed = false;
                    System.Windows.MessageBox.Show(STR_ERR_TYPE_MSG, RegEdit.STR_ERR_TITLE, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
                }
            }
            else
            {
                System.Windows.MessageBox.Show(STR_ERR_KEY_MSG, RegEdit.STR_ERR_TITLE, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
                bSucceed = false;
            }

            return bSucceed;
        }

        // Propriétés de l'objet
        /// <summary>
        ///     Nom du produit
        ///     Doit également être le chemin de la clef dans 'HKEY_CURRENT_USER\Software'
        /// </summary>
        public string AppNameKey
        {
            // Stored as given, without the trailing "\" that the constructor adds, so a new value
            // must end with "\".
            get { return _strAppNameKey; }
            set { _strAppNameKey = value; }
        }

        /// <summary>
        ///     Retourne la valeur associée à une enumération
        /// </summary>
        /// <param name="key">
        ///     Enumeration
        /// </param>
        /// <returns>
        ///     Valeur associée à l'enumération
        /// </returns>
        public T GetKeyValue<T>(Enum key)
        {
            object objValue;
            // Success is not checked. A missing value yields the registered default. An unknown
            // key or wrong type yields false or 0 for bool, long and double, and default(T)
            // otherwise.
            GetKeyValue(key, out objValue, typeof(T));
            ManageSpecialConversion(typeof(T), ref objValue);

            return (objValue != null) ? (T)objValue : default(T);
        }

        /// <summary>
        ///     Retourne la valeur associée à une enumération
        /// </summary>
        /// <param name="key">
        ///     Enumération
        /// </param>
        /// <param name="value">
        ///     Valeur associée à l'enumération
        /// </param>
        /// <returns>
        ///     True: ok
        ///     False: En cas d'erreur sur la récupération de la clef
        /// </returns>
        public bool GetKeyValue<T>(Enum key, out T value)
        {
            value = default(T);
            object objValue;
            bool bSuccedd = GetKeyValue(key, out objValue, typeof(T));
            // A value can come back even when the result is false: after a failed read it holds
            // the registered default.
            if (objValue != null)
            {
                ManageSpecialConversion(typeof(T), ref objValue);
                value = (T)objValue;
            }
            return bSuccedd;
        }

        /// <summary>
        ///     Ecriture d'une valeur associée à une enumération
        /// </summary>
        /// <param name="key">
        ///     Enumération
        /// </param>
        /// <param name="objValue">
        ///     Valeur associée à l'enumération
        /// </param>
        /// <returns>
        ///     True: ok
        ///     False: Erreur
        /// </returns>
        public bool SetKeyValue(Enum key, object objValue)
        {
            bool bSucceed;

            //Récupère la donnée en base de registre
            RegData oRegData = GetRegData(key);
            // objValue must not be null, and its runtime type must match the registered default
            // exactly. On a mismatch nothing is written.
            if (oRegData != null)
            {
                //Test si le type est le bon
                if (objValue.GetType() == oRegData.pValueType)
                {
                    //Ecriture de la valeur en base de registre
                    WriteValue(oRegData.pKeyPath, objValue);

                    bSucceed = true;
                }
                else
                {
                    bSucceed = false;
                    System.Windows.MessageBox.Show(STR_ERR_TYPE_MSG, RegEdit.STR_ERR_TITLE, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
                }
            }
            else
            {
                System.Windows.MessageBox.Show(STR_ERR_KEY_MSG, RegEdit.STR_ERR_TITLE, System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Stop);
                bSucceed = false;
            }

            return bSucceed;
        }
    }
}
