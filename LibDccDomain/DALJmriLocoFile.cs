/*
 * Reads, writes, deletes and restamps locomotive XML files kept under one main folder, mapping
 * each file to a LocoFile with its decoder, CV values and key/value attributes. LoadAllLocoFiles
 * clears the shared error list and then loads every .xml file in the folder tree through
 * LoadLocoFile. The helpers that LoadLocoFile uses log each missing node or bad number into that
 * list while loading goes on, and LoadingErrorReport hands out a copy of the list. SaveLocoFile
 * writes the same element and attribute names that LoadLocoFile reads, so a layout change must be
 * made in both. UpdateLocoFileStatus relies on both, reloading a file from disk, changing its
 * status and saving it again.
 */
using ElviMex.Utils;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace LibDccDomain
{
    /// <summary>
    /// Extension de TreeViewReportStructure pour le cas du chargement des fichiers locomotive
    /// </summary>
    public class DALJmriLocoFileLoadingError : TreeViewReportStructure
    {
        /// <summary>
        /// Only forwards to the TreeViewReportStructure constructors; every entry in the loading
        /// report is built through one of these.
        /// </summary>
        public DALJmriLocoFileLoadingError() : base() { }
        public DALJmriLocoFileLoadingError(string title, TreeViewReportStatus status) : base(title, status) { }
        public DALJmriLocoFileLoadingError(string title, TreeViewReportStatus status, params string[] messages) : base(title, status, messages) { }
    }

    /// <summary>
    /// Classe de gestion des fichiers de locomotive
    /// </summary>
    public class DALJmriLocoFile : IDALLocoFile
    {
        #region Constants

        /// <summary>
        /// extension fichier
        /// </summary>
        private const string FILE_EXT = ".xml";

        // lines names
        private const string XML_ROOT_NODE = "locomotive-config";
        /// <summary>
        /// Looked up as a child of the "locomotive-config" root; LoadLocoFile returns null when
        /// either of the two is missing.
        /// </summary>
        private const string XML_LOCO_NODE = "locomotive";
        // locomotive attributes
        private const string XML_ATT_ID = "id";
        private const string XML_ATT_MFG = "mfg";
        private const string XML_ATT_OWNER = "owner";
        private const string XML_ATT_COMMENT = "comment";
        private const string XML_ATT_IMG_ICON_PATH = "iconFilePath";
        /// <summary>
        /// Element filled from CreationDate, which SetCreationDate refreshes just before each save.
        /// </summary>
        private const string XML_CREATION_DATE = "dateUpdated";
        private const string XML_DECODER = "decoder";
        // deoder node attribute
        private const string XML_ATT_DECODER_MODEL = "model";
        private const string XML_ATT_DECODER_FAMILY = "family";
        // CV values
        private const string XML_VALUES = "values";
        /// <summary>
        /// Plain and indexed CVs use different element names: SaveLocoFile picks one by whether
        /// PiAddress has a value, and LoadLocoFile reads the plain list first and then the indexed
        /// list.
        /// </summary>
        private const string XML_CV_VALUE = "CVvalue";
        private const string XML_CV_INDEX_VALUE = "indexedCVvalue";
        /// <summary>
        /// Holds the full address text that LoadLocoFile passes to the DccAction string
        /// constructor; it is the only address data read back.
        /// </summary>
        private const string XML_ATT_CV_NAME = "name";
        private const string XML_ATT_CV_VALUE = "value";
        // Attribute key/value
        private const string XML_ATTRIBUTE_PAIRS = "attributepairs";
        private const string XML_KEY_VALUE_PAIR = "keyvaluepair";
        private const string XML_KEY = "key";
        private const string XML_VALUE = "value";
        /// <summary>
        /// Keys searched inside the attributepairs element; a key absent from a file loads as an
        /// empty string.
        /// </summary>
        private const string XML_KEY_AUTHOR = "Author";
        private const string XML_KEY_LOCO_TYPE = "LocomotiveType";
        private const string XML_KEY_LOCO_TIME = "LocomotiveTime";
        private const string XML_KEY_LOCO_SPEED = "LocomotiveMaxSpeed";
        private const string XML_KEY_DECODER_MFG = "DecoderMfg";
        private const string XML_KEY_LOCO_STATUS = "LocomotiveStatus";

        // data read
        private const string XML_ICV_PI_CV = "piCv";
        /// <summary>
        /// Written only for indexed CVs; LoadLocoFile does not read these attributes back.
        /// </summary>
        private const string XML_ICV_PI_VAL = "piVal";
        private const string XML_ICV_SI_CV = "siCv";
        private const string XML_ICV_SI_VAL = "siVal";
        private const string XML_ICV = "iCv";

        #endregion

        #region Fields

        /// <summary>
        /// chemin du dossier principal
        /// </summary>
        private string _strMainFolderPath;
        /// <summary>
        /// 
        /// erreur loading
        /// </summary>
        private List<DALJmriLocoFileLoadingError> _listErrorReport;
        /// <summary>
        /// xml reader
        /// </summary>
        private XmlReaderSettings _xmlReaderSettings;

        #endregion

        #region PrivateMethodes

        /// <summary>
        /// Recuperation noeud xml simple avec test erreur syntaxe
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="xpath"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private XmlNode SelectSingleNodeSafely(XmlNode parentNode, string xpath, string fileName)
        {
            // For these constants the XPath is a plain child element name. A missing node adds an
            // ERROR entry naming the file and the path and returns null, and each caller decides
            // whether that ends the load.
            XmlNode singleNode = parentNode.SelectSingleNode(xpath);
            if (singleNode == null)
            {
                _listErrorReport.Add(new DALJmriLocoFileLoadingError(string.Format(Properties.Resources.dalJmriLocoXmlFileNotValid, fileName), TreeViewReportStatus.ERROR,
                    string.Format(Properties.Resources.dalJmriLocoXmlNodeNotFound, xpath)));
                return null;
            }
            return singleNode;
        }

        /// <summary>
        /// extraction valeur attribue noeud xml
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="attr"></param>
        /// <returns></returns>
        private string ExtractAttributeSafely(XmlNode parentNode, string attr)
        {
            // A missing attribute gives an empty string, so callers can assign the result without
            // null checks.
            XmlAttribute attrib = parentNode.Attributes[attr];
            if (attrib == null)
            {
                return "";
            }
            return attrib.Value;
        }

        /// <summary>
        /// extraction attribue noeud xml SAFELY avec erreur
        /// </summary>
        /// <param name="parentNode"></param>
        /// <param name="attr"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private int ExtractAttributeIntSafely(XmlNode parentNode, string attr, string fileName)
        {
            int iResult;
            string strAttrib = ExtractAttributeSafely(parentNode, attr);
            // A missing or empty attribute becomes 0 without a report; only text that fails
            // Int32.TryParse, such as "12a", is logged, and it also becomes 0.
            if (strAttrib == "")
            {
                return 0;
            }
            if (Int32.TryParse(strAttrib, out iResult))
            {
                return iResult;
            }
            _listErrorReport.Add(new DALJmriLocoFileLoadingError(string.Format(Properties.Resources.dalJmriLocoXmlAttributeNotValid, attr), TreeViewReportStatus.ERROR,
                "Value : " + strAttrib, "File : " + fileName));
            return 0;
        }

        /// <summary>
        /// extraction valeur associé à une key (pour balise paires)
        /// </summary>
        /// <param name="xmlAttributePairs"></param>
        /// <param name="key"></param>
        /// <returns></returns>
        private string ExtractChildNodeIfExist(XmlNode xmlAttributePairs, string key)
        {
            // Scans keyvaluepair children in document order and stops at the first whose key text
            // equals the requested key exactly, case included.
            XmlNodeList lstItems = xmlAttributePairs.SelectNodes(XML_KEY_VALUE_PAIR);
            int i = 0;
            bool fFound = false;

            while ((i < lstItems.Count) && !fFound)
            {
                if (lstItems.Item(i).SelectSingleNode(XML_KEY).InnerText == key)
                {
                    fFound = true;
                }
                else
                {
                    i++;
                }
            }
            if (fFound)
            {
                return lstItems.Item(i).SelectSingleNode(XML_VALUE).InnerText;
            }
            else
            {   // cas compatibilite ancienne version programme
                return "";
            }
        }

        #endregion

        #region Methodes publiques

        /// <summary>
        /// CTOR - instanciation avec chemin dossier fichier de locomotives
        /// </summary>
        public DALJmriLocoFile(string strLocoFilesFolder)
        {
            _strMainFolderPath = strLocoFilesFolder;
            _listErrorReport = new List<DALJmriLocoFileLoadingError>();
            _xmlReaderSettings = new XmlReaderSettings();
            // With no resolver, the external DTD named in the DOCTYPE that SaveLocoFile writes is
            // not fetched, and ProhibitDtd false lets that DOCTYPE be parsed instead of rejected.
            _xmlReaderSettings.XmlResolver = null;
            _xmlReaderSettings.ProhibitDtd = false;
        }

        /// <summary>
        /// conversion chaine en enum
        /// </summary>
        private T ConvertStringToEnum<T>(string rawValue)
        {
            T status;

            // Null or empty text gives default(T) at once; otherwise the parse ignores case, and
            // any text Enum.Parse rejects also yields default(T).
            if (string.IsNullOrEmpty(rawValue))
            {
                return default(T);
            }

            try
            {
                status = (T)Enum.Parse(typeof(T), rawValue, true);
            }
            catch
            {
                status = default(T);
            }
            return status;
        }

        /// <summary>
        /// suppression char(13) en cas de comment \r\n (causes : désérialisation decoder fourni avec jmri)
        /// </summary>
        /// <param name="comment"></param>
        /// <returns></returns>
        private string ConvertCommentToXmlString(string comment)
        {
            // Used on save: "a\r\nb" is stored as "a\nb", and ConvertXmlStringToComment turns it
            // back into "a\r\nb" on load.
            return comment.Replace("\r\n", "\n");
        }

        private string ConvertXmlStringToComment(string strXmlString)
        {
            // Every "\n" becomes "\r\n", so a comment read from a file written without carriage
            // returns gains them.
            return strXmlString.Replace("\n", "\r\n");
        }

        /// <summary>
        /// mise en forme fichier locomotive à partir informations
        /// </summary>
        /// <param name="dccFile"></param>
        /// <returns></returns>
        public static string CreateLocoFileFileName(LocoFile dccFile)
        {
            // Gives the base name without extension; SaveLocoFile and
            // LocoFileAlreadyExistInMainFolder both append FILE_EXT, so saved file names follow
            // the loco Name and not the name a file was loaded from.
            return StringUtils.RemoveInvalidFileNameChars(dccFile.Name);
        }

        /// <summary>
        /// balise key value
        /// </summary>
        private void WriteKeyValuePair(XmlTextWriter xmlWriter, string key, string value)
        {
            // Writes keyvaluepair holding a key element and a value element, the shape
            // ExtractChildNodeIfExist searches.
            xmlWriter.WriteStartElement(XML_KEY_VALUE_PAIR);
            xmlWriter.WriteElementString(XML_KEY, key);
            xmlWriter.WriteElementString(XML_VALUE, value);
            xmlWriter.WriteEndElement();
        }

        #endregion

        #region IDALLocoFileImplementation

        /// <summary>
        /// chargement de l'ensemble des fichiers de locomotive
        /// </summary>
        /// <returns></returns>
        public List<LocoFile> LoadAllLocoFiles()
        {
            List<LocoFile> lstLocoFiles = new List<LocoFile>();
            // Clearing here limits the report to this batch; calling LoadLocoFile directly appends
            // to the list without clearing it.
            _listErrorReport.Clear();
            if (!Directory.Exists(_strMainFolderPath))
            {
                // A missing folder is logged as FATALERROR and gives an empty list, not null.
                _listErrorReport.Add(new DALJmriLocoFileLoadingError(Properties.Resources.dalJmriLocoMainFolderNotFound + _strMainFolderPath, TreeViewReportStatus.FATALERROR));
                return lstLocoFiles;
            }
            // Searches subfolders as well, while SaveLocoFile, RemoveLocoFile and
            // LocoFileAlreadyExistInMainFolder only combine paths with the main folder itself.
            string[] lstLocoFilePaths = Directory.GetFiles(_strMainFolderPath, "*" + FILE_EXT, SearchOption.AllDirectories);
            foreach (string strFilePath in lstLocoFilePaths)
            {
                LocoFile oLocoFile = LoadLocoFile(strFilePath);
                // Files that fail to parse or lack the root or locomotive node come back as null
                // and are left out; the reasons are in the error report.
                if (oLocoFile != null)
                {
                    lstLocoFiles.Add(oLocoFile);
                }
            }
            return lstLocoFiles;
        }

        /// <summary>
        /// chargement fichier locomotive unique
        /// </summary>
        /// <param name="strFilePath"></param>
        /// <returns></returns>
        public LocoFile LoadLocoFile(string strFilePath)
        {
            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                // Reads the whole file into memory and parses it with the shared reader settings;
                // any read or XML error logs a FATALERROR with the exception text and returns
                // null.
                System.IO.StringReader sr = new System.IO.StringReader(File.ReadAllText(strFilePath));
                XmlReader xmlReader = XmlReader.Create(sr, _xmlReaderSettings);
                xmlDoc.Load(xmlReader);
                sr.Dispose();
            }
            catch (Exception ex)
            {
                _listErrorReport.Add(new DALJmriLocoFileLoadingError(string.Format(Properties.Resources.dalJmriLocoMainLoadingFileError, strFilePath, ex.Message), TreeViewReportStatus.FATALERROR,
                    ex.Message));
                return null;
            }

            LocoFile locoFile = new LocoFile();
            // Only the file name is kept, without its folder, so later Path.Combine calls resolve
            // it against the main folder.
            locoFile.FileFileName = Path.GetFileName(strFilePath);

            XmlNode rootNode = SelectSingleNodeSafely(xmlDoc, XML_ROOT_NODE, locoFile.FileFileName);

            // Only the root and locomotive nodes are required; each later node is optional, though
            // a missing one still adds an ERROR entry through SelectSingleNodeSafely.
            if (rootNode == null)
            {
                return null;
            }

            XmlNode locoNode = SelectSingleNodeSafely(rootNode, XML_LOCO_NODE, locoFile.FileFileName);

            if (locoNode == null)
            {
                return null;
            }

            locoFile.Comment = ConvertXmlStringToComment(ExtractAttributeSafely(locoNode, XML_ATT_COMMENT));
            locoFile.ImageFileName = ExtractAttributeSafely(locoNode, XML_ATT_IMG_ICON_PATH);
            locoFile.Name = ExtractAttributeSafely(locoNode, XML_ATT_ID);
            locoFile.LocomotiveManufacturer = ExtractAttributeSafely(locoNode, XML_ATT_MFG);
            locoFile.LocomotiveOwner = ExtractAttributeSafely(locoNode, XML_ATT_OWNER);

            XmlNode creationDateNode = SelectSingleNodeSafely(locoNode, XML_CREATION_DATE, locoFile.FileFileName);
            if (creationDateNode!=null)
            { 
                locoFile.CreationDate = creationDateNode.InnerText;
            }

            // Decoder
            XmlNode decoderNode = SelectSingleNodeSafely(locoNode, XML_DECODER, locoFile.FileFileName);
            if (decoderNode != null)
            {
                locoFile.DccDecoderFamilyName = ExtractAttributeSafely(decoderNode, XML_ATT_DECODER_FAMILY);
                locoFile.DccDecoderModel = ExtractAttributeSafely(decoderNode, XML_ATT_DECODER_MODEL);
            }

            // values
            XmlNode valuesNode = SelectSingleNodeSafely(locoNode, XML_VALUES, locoFile.FileFileName);
            if (valuesNode != null)
            {
                // Cleared before filling, so the list holds only the values read from this file.
                locoFile.DccActionsList.Clear();
                XmlNodeList xmlItems = valuesNode.SelectNodes(XML_CV_VALUE);
                foreach (XmlNode xmlItem in xmlItems)
                {
                    // The name attribute is split into CV, PI and SI by the DccAction string
                    // constructor; a missing value attribute gives 0.
                    locoFile.DccActionsList.Add(new DccAction(ExtractAttributeSafely(xmlItem, XML_ATT_CV_NAME),
                        ExtractAttributeIntSafely(xmlItem, XML_ATT_CV_VALUE, locoFile.FileFileName)));
                }
                xmlItems = valuesNode.SelectNodes(XML_CV_INDEX_VALUE);
                foreach (XmlNode xmlItem in xmlItems)
                {
                    locoFile.DccActionsList.Add(new DccAction(ExtractAttributeSafely(xmlItem, XML_ATT_CV_NAME),
                        ExtractAttributeIntSafely(xmlItem, XML_ATT_CV_VALUE, locoFile.FileFileName)));
                }
            }

            // attributesPairs read Null SAFELY
            XmlNode xmlAttributesPairs = SelectSingleNodeSafely(locoNode, XML_ATTRIBUTE_PAIRS, locoFile.FileFileName);
            if (xmlAttributesPairs != null)
            {
                locoFile.Author = ExtractChildNodeIfExist(xmlAttributesPairs, XML_KEY_AUTHOR);
                locoFile.LocomotiveType = ExtractChildNodeIfExist(xmlAttributesPairs, XML_KEY_LOCO_TYPE);
                locoFile.LocomotiveTime = ExtractChildNodeIfExist(xmlAttributesPairs, XML_KEY_LOCO_TIME);
                locoFile.LocomotiveMaxSpeed = ExtractChildNodeIfExist(xmlAttributesPairs, XML_KEY_LOCO_SPEED);
                locoFile.DccDecoderManufacturer = ExtractChildNodeIfExist(xmlAttributesPairs, XML_KEY_DECODER_MFG);
                // Status is saved with ToString and parsed back here; missing or unparsable text
                // gives the enum's default.
                locoFile.Status = ConvertStringToEnum<LocoStatus>(ExtractChildNodeIfExist(xmlAttributesPairs, XML_KEY_LOCO_STATUS));
            }
            return locoFile;
        }

        /// <summary>
        /// sauvegarde d'un fichier de locomotive
        /// </summary>
        /// <param name="locoFile"></param>
        public void SaveLocoFile(LocoFile locoFile)
        {
            // crée le dossier principal s'il n'existe pas
            if (!Directory.Exists(_strMainFolderPath))
            {
                try
                {
                    // A failure is rethrown as a plain Exception carrying the folder path, with
                    // the original as its inner exception.
                    Directory.CreateDirectory(_strMainFolderPath);
                }
                catch (Exception e)
                {
                    throw new Exception(string.Format(Properties.Resources.dalJmriLocoMainFolderCannotCreate, _strMainFolderPath), e);
                }
            }
            // FileFileName is rebuilt from Name, so after a rename the file is written under the
            // new name and the file with the old name stays in place.
            locoFile.FileFileName = CreateLocoFileFileName(locoFile) + FILE_EXT;
            locoFile.SetCreationDate();
            // Creates or overwrites the file; the writer is only closed at the end of the method.
            XmlTextWriter xmlWriter = new XmlTextWriter(Path.Combine(_strMainFolderPath, locoFile.FileFileName), System.Text.Encoding.UTF8);
            xmlWriter.Formatting = System.Xml.Formatting.Indented;
            xmlWriter.WriteStartDocument();
            // The DOCTYPE names an external DTD path that is not fetched on load, because the
            // reader settings have no resolver.
            xmlWriter.WriteDocType(XML_ROOT_NODE, null, "/xml/DTD/locomotive-config.dtd", null);
            xmlWriter.WriteStartElement(XML_ROOT_NODE);
            xmlWriter.WriteComment("Written by Dcc Center. Gallebex Priroza. No copyright 2020 ;)");
            xmlWriter.WriteStartElement(XML_LOCO_NODE);
            // attributs
            xmlWriter.WriteAttributeString(XML_ATT_ID, locoFile.Name);
            // Attributes must be written before WriteElementString below, since an XmlTextWriter
            // can only add attributes while the start tag is still open.
            xmlWriter.WriteAttributeString(XML_ATT_COMMENT, ConvertCommentToXmlString(locoFile.Comment));
            // Manufacturer and owner get the same line break conversion, but LoadLocoFile converts
            // back only the comment.
            xmlWriter.WriteAttributeString(XML_ATT_MFG, ConvertCommentToXmlString(locoFile.LocomotiveManufacturer));
            xmlWriter.WriteAttributeString(XML_ATT_OWNER, ConvertCommentToXmlString(locoFile.LocomotiveOwner));
            xmlWriter.WriteAttributeString(XML_ATT_IMG_ICON_PATH, locoFile.ImageFileName);
            xmlWriter.WriteElementString(XML_CREATION_DATE, locoFile.CreationDate);
            // decoder
            xmlWriter.WriteStartElement(XML_DECODER);
            xmlWriter.WriteAttributeString(XML_ATT_DECODER_MODEL, locoFile.DccDecoderModel);
            xmlWriter.WriteAttributeString(XML_ATT_DECODER_FAMILY, locoFile.DccDecoderFamilyName);
            xmlWriter.WriteEndElement(); //XML_DECODER
            // Attributs key/value
            xmlWriter.WriteStartElement(XML_ATTRIBUTE_PAIRS);
            WriteKeyValuePair(xmlWriter, XML_KEY_AUTHOR, locoFile.Author);
            WriteKeyValuePair(xmlWriter, XML_KEY_LOCO_TYPE, locoFile.LocomotiveType);
            WriteKeyValuePair(xmlWriter, XML_KEY_LOCO_TIME, locoFile.LocomotiveTime);
            WriteKeyValuePair(xmlWriter, XML_KEY_LOCO_SPEED, locoFile.LocomotiveMaxSpeed);
            WriteKeyValuePair(xmlWriter, XML_KEY_DECODER_MFG, locoFile.DccDecoderManufacturer);
            WriteKeyValuePair(xmlWriter, XML_KEY_LOCO_STATUS, locoFile.Status.ToString());
            xmlWriter.WriteEndElement(); //XML_ATTRIBUTE_PAIRS
            // CV Values
            xmlWriter.WriteStartElement(XML_VALUES);
            foreach (DccAction dccAction in locoFile.DccActionsList)
            {
                // The PI alone decides the element, so an action with an SI but no PI is written
                // as a plain CVvalue.
                if (!dccAction.PiAddress.HasValue)
                {
                    xmlWriter.WriteStartElement(XML_CV_VALUE);
                }
                else
                {
                    xmlWriter.WriteStartElement(XML_CV_INDEX_VALUE);
                }
                xmlWriter.WriteAttributeString(XML_ATT_CV_NAME, dccAction.CvAddressFull);
                xmlWriter.WriteAttributeString(XML_ATT_CV_VALUE, dccAction.CvValue.ToString());
                // cv indexé
                if (dccAction.PiAddress.HasValue)
                {
                    // A missing SI is written as -1, the marker that the four-argument DccAction
                    // constructor treats as no index.
                    xmlWriter.WriteAttributeString(XML_ICV_PI_VAL, dccAction.PiAddress.GetValueOrDefault(-1).ToString());
                    xmlWriter.WriteAttributeString(XML_ICV_SI_VAL, dccAction.SiAddress.GetValueOrDefault(-1).ToString());
                    xmlWriter.WriteAttributeString(XML_ICV, dccAction.CvAddress.ToString());
                }
                xmlWriter.WriteEndElement();
            }
            // Closes values, locomotive and locomotive-config in that order; Close then flushes
            // the file.
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.WriteEndElement();
            xmlWriter.Close();
        }

        /// <summary>
        /// suppression fichier locomotive
        /// </summary>
        /// <param name="locoFile"></param>
        public void RemoveLocoFile(LocoFile locoFile)
        {
            string strFilePath = Path.Combine(_strMainFolderPath, locoFile.FileFileName);
            // A missing file is ignored, so removing a loco that was never saved does nothing.
            if (!File.Exists(strFilePath))
            {
                return;
            }
            File.Delete(strFilePath);
        }

        /// <summary>
        /// modification statut loco file
        /// </summary>
        /// <param name="locoFile"></param>
        /// <param name="newStatus"></param>
        public void UpdateLocoFileStatus(LocoFile locoFile, LocoStatus newStatus)
        {
            // mise à jour en lecture fichier (pour éviter modif liste actions qui peut être triée)
            string strFilePath = Path.Combine(_strMainFolderPath, locoFile.FileFileName);
            // Reloading from disk means unsaved edits on the passed LocoFile, its action list
            // order included, are not written; only the status changes. A failed reload, already
            // logged, ends without saving.
            LocoFile lafTemp = LoadLocoFile(strFilePath);
            if (lafTemp == null)
            {
                return;
            }
            lafTemp.Status = newStatus;
            SaveLocoFile(lafTemp);
        }

        /// <summary>
        /// Vrai si fichier existant dans dossier configuration
        /// </summary>
        /// <param name="locoFile"></param>
        /// <returns></returns>
        public bool LocoFileAlreadyExistInMainFolder(LocoFile locoFile)
        {
            // Uses the name derived from Name rather than FileFileName, matching the file
            // SaveLocoFile would write.
            return File.Exists(Path.Combine(_strMainFolderPath, CreateLocoFileFileName(locoFile) + FILE_EXT));
        }

        /// <summary>
        /// rapport chargement d'erreur des fichiers loco (si existe)
        /// </summary>
        public List<ElviMex.Utils.TreeViewReportStructure> LoadingErrorReport
        {
            get
            {
                // Builds a new list on each call, typed as the base class, so callers can change
                // it without touching the internal list; the entries themselves are shared.
                List<TreeViewReportStructure> lstErrors = new List<TreeViewReportStructure>();
                foreach (var error in _listErrorReport)
                {
                    lstErrors.Add(error);
                }
                return lstErrors;
            }
        }

        #endregion
    }
}
