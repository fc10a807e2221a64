using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using ElviMex.Utils;

namespace LibDccDomain
{
	/// <summary>
	/// Reads JMRI decoder definition XML files into JmriDccDecoder objects and writes them back.
	/// Load problems are collected in LoadingErrorStack instead of being thrown.
	/// </summary>
	public class DALJmriDccDecoder
	{
		//const
		private const string XML_NODE_ROOT_DECOD_CONFIG = "decoder-config";
		private const string XML_NODE_ROOT_DECOD = "decoder";

		private const string XML_NODE_DECODER = XML_NODE_ROOT_DECOD_CONFIG + @"/" + XML_NODE_ROOT_DECOD;

		//nodes
		private const string XML_NODE_VERSION = "version";
		private const string XML_ATT_AUTHOR = "author";
		private const string XML_ATT_LASTUPDATED = "lastUpdated";
		private const string XML_ATT_VERISON = "version";

		private const string XML_NODE_FAMILY = "family";
		private const string XML_ATT_NAME = "name";
		private const string XML_ATT_MFG = "mfg";

		private const string XML_NODE_MODEL = "model";
		private const string XML_ATT_MODEL = "model";
		private const string XML_ATT_LOW_VERSION_ID = "lowVersionID";
		private const string XML_ATT_HIGH_VERSION_ID = "highVersionID";
		private const string XML_ATT_NUM_OUTS = "numOuts";
		private const string XML_ATT_NUM_FNS = "numFns";

		private const string XML_NODE_OUTPUT = "output";
		private const string XML_ATT_MAX_CURRENT = "maxcurrent";

		private const string XML_NODE_PROGRAMMING = "programming";
		private const string XML_NODE_CAPABILITY = "capability";
		private const string XML_NODE_PARAMETER = "parameter";

		private const string XML_NODE_VARIABLES = "variables";
		private const string XML_NODE_VARIABLE = "variable";
		private const string XML_NODE_INDEXED_VARIABLE = "ivariable";
		private const string XML_NODE_CONST = "constant";
		private const string XML_ATT_EXCLUDE = "exclude";

		private const string XML_ATT_CV = "CV";
		private const string XML_ATT_CV_NAME = "CVName";
		private const string XML_ATT_PI = "PI";
		private const string XML_ATT_SI = "SI";
		private const string XML_ATT_CVFIRST = "cvFirst";

		private const string XML_ATT_LABEL = "label";
		private const string XML_ATT_ITEM = "item";
		private const string XML_ATT_VALUE_DEF = "default";
		private const string XML_ATT_MIN_OUT = "minOut";
		private const string XML_ATT_PI_CV = "PICV";
		private const string XML_ATT_SI_CV = "SICV";
		private const string XML_NODE_DECVAL = "decVal";
		private const string XML_NODE_INDEXEDVAL = "indexedVal";
		private const string XML_ATT_VALUE_MIN = "min";
		private const string XML_ATT_VALUE_MAX = "max";
		private const string XML_ATT_MASK = "mask";
		private const string XML_ATT_COMMENT = "comment";

		private const string XML_NODE_SPEEDTABLE = "speedTableVal";

		private const string XML_NODE_RESETS = "resets";
		private const string XML_NODE_FACT_RESET = "factReset";
		private const string XML_ATT_RESET_CV = "CV";
		private const string XML_ATT_RESET_DEF = "default";
		private const string XML_ATT_RESET_LABEL = "label";

		//members
		private string _strDecodersFolderPath;
		private List<DALDccDecoderJmriLoadingError> _listLoadingErrorStack;
		private Dictionary<string, string> _dicFunctionLabel;
		private IProgressBar _progBar;
		/// <summary>
		/// volatile because StopLoadingFile may be called from another thread while LoadFiles
		/// loops.
		/// </summary>
		private volatile bool _stopLoadingFile;

		public DALJmriDccDecoder(string decoderFolderPath, IProgressBar progBarUsed)
		{
			_strDecodersFolderPath = decoderFolderPath;
			_listLoadingErrorStack = new List<DALDccDecoderJmriLoadingError>();
			_progBar = progBarUsed;
			// Suffixes expanded inside function labels by GetFunctionNameSafely. For example,
			// "F0(f)" becomes "F0 en avant".
			_dicFunctionLabel = new Dictionary<string, string>();
			//feux
			_dicFunctionLabel.Add("(f)", " en avant");
			_dicFunctionLabel.Add("(r)", " en arrière");
			_dicFunctionLabel.Add("(forward)", " en avant");
			_dicFunctionLabel.Add("(rearward)", " en arrière");
		}

		/// <summary>
		/// Add an error into the list for not valid file
		/// </summary>
		/// <param name="strFilePath">File path</param>
		/// <param name="aDetails">Details</param>
		private void AddErrorStackNotValidFile(string strFilePath, params string[] aDetails)
		{
			_listLoadingErrorStack.Add(new DALDccDecoderJmriLoadingError(string.Format(Properties.Resources.dalDecoderJmriXmlFileNotValid, Path.GetFileName(strFilePath)), aDetails));
		}

		/// <summary>
		/// Add an error (=warning) into the list for incomplete file
		/// </summary>
		/// <param name="strFilePath">File path</param>
		/// <param name="aDetails">Details</param>
		private void AddWarningStackIncompleteFile(string strFilePath, params string[] aDetails)
		{
			DALDccDecoderJmriLoadingError loadingError = new DALDccDecoderJmriLoadingError(string.Format(Properties.Resources.dalDecoderJmriXmlFileIncomplete, Path.GetFileName(strFilePath)), aDetails);
			loadingError.Status = TreeViewReportStatus.Warning;
			_listLoadingErrorStack.Add(loadingError);
		}

		/// <summary>
		/// Safely get the value defined by attributeName from XmlNode xmlNode.
		/// Return ""(emptyString) value if no attribute found.
		/// </summary>
		/// <param name="xmlNode">XML node</param>
		/// <param name="attributeName">Attribute name</param>
		/// <returns>Attribute value</returns>
		private string GetAttributeSafely(XmlNode xmlNode, string attributeName)
		{
			// A missing attribute and an attribute with an empty value both give "", and callers
			// cannot tell them apart.
			XmlAttribute kAtt = xmlNode.Attributes[attributeName];
			if (kAtt != null)
				return kAtt.InnerText;
			return "";
		}

		/// <summary>
		/// Safely get the value from xmlNode attribute defined by attributeName.
		/// Return defValue value if no attribute found.
		/// Return defValue value and an error into errors stack if the attribute value is not a integer.
		/// </summary>
		/// <param name="xmlNode">XML node</param>
		/// <param name="attributeName">Attribute name</param>
		/// <param name="iDefValue">Default value</param>
		/// <param name="strFilePath">File path</param>
		/// <returns></returns>
		private int GetAttributeSafelyInt(XmlNode xmlNode, string attributeName, int iDefValue, string strFilePath)
		{
			string strValue = GetAttributeSafely(xmlNode, attributeName);
			// Missing or empty values fall back to the default without recording an error. Only
			// non-integer text is reported.
			if (strValue == "")
				return iDefValue;
			if (!int.TryParse(strValue, out int iValue))
			{
				AddErrorStackNotValidFile(strFilePath, string.Format(Properties.Resources.dalDecoderJmriXmlNodeNotValid, attributeName));
				return iDefValue;
			}
			return iValue;
		}

		/// <summary>
		/// Safely get the InnerText value from xmlNode.
		/// Replace non integer value by defValue.
		/// </summary>
		/// <param name="xmlNode">XML node</param>
		/// <param name="defValue">Default value</param>
		/// <param name="strFilePath">File path</param>
		/// <returns></returns>
		private int GetInnerTextSafelyInt(XmlNode xmlNode, int defValue, string strFilePath)
		{
			// int.TryParse accepts surrounding whitespace, so an inner text of " 29 " reads as 29.
			if (!int.TryParse(xmlNode.InnerText, out int iValue))
			{
				AddErrorStackNotValidFile(strFilePath, string.Format(Properties.Resources.dalDecoderJmriXmlNodeNotValid, xmlNode.Name));
				return defValue;
			}
			return iValue;
		}

		/// <summary>
		/// Get the attribute value according to the attributeName passed in parameter.
		/// Return a mask value built from the attribute value, each 'V' char setting the bit at the same position.
		/// If the attribute value is empty or has less than 8 chars return an empty mask with an error in ErrorStack.
		/// </summary>
		/// <param name="xmlNode">XML node</param>
		/// <param name="attributeName">Attribute name</param>
		private BitArray GetAttributeSafelyMask(XmlNode xmlNode, string attributeName, string strFilePath)
		{
			string strAttributeValue = GetAttributeSafely(xmlNode, attributeName);
			BitArray maskNew = new BitArray(8);
			maskNew.SetAll(false);
			// Only the first 8 characters are read, and any extra characters are ignored.
			if (strAttributeValue == "" || strAttributeValue.Length < 8)
			{
				AddErrorStackNotValidFile(strFilePath, string.Format(Properties.Resources.dalDecoderJmriXmlNodeNotValid, attributeName));
				return maskNew;
			}

			//as the string XML has a mask value from left to right and bit XX1XXXXX stored as [X][X][X][X][X][1][X][X], the mask is the wrong way
			for (int i = 0; i < maskNew.Length; i++)
				if (strAttributeValue[i] == 'V')
					maskNew[i] = true;

			return maskNew;
		}

		/// <summary>
		/// Return the associated function if exist
		/// </summary>
		/// <returns></returns>
		private string GetFunctionNameSafely(string strVarLabel, XmlNode xmlNode, string strFilePath)
		{
			// Words are split on spaces, and the first word containing an uppercase "F" becomes
			// the function name. With no such word the result is null.
			string[] arrayLabelWords = strVarLabel.Split(new char[] { ' ' });
			string strFunctionWord = null;
			int i = 0;
			while (i < arrayLabelWords.Length && strFunctionWord == null)
			{
				if (arrayLabelWords[i].Contains("F"))
					strFunctionWord = "F";
				else if (arrayLabelWords[i].Contains("Function"))
					strFunctionWord = "Function";
				else
					i++;
			}
			if (strFunctionWord == null)
				return null;

			string strFunctionLabel = arrayLabelWords[i];
			// Every key is replaced, so "F0(r)" becomes "F0 en arrière".
			foreach (string strKey in _dicFunctionLabel.Keys)
				strFunctionLabel = strFunctionLabel.Replace(strKey, _dicFunctionLabel[strKey]);

			return strFunctionLabel;
		}

		/// <summary>
		/// Get a variable from its node
		/// </summary>
		/// <param name="variableNode">Variable node</param>
		/// <param name="strFilePath">File path</param>
		/// <returns></returns>
		private JmriVariable GetJmriVariable(XmlNode variableNode, bool? cvFirstForIndexedCV, string strFilePath)
		{
			JmriVariable jmriVar = new JmriVariable();
			// When the decoder has not declared cvFirst, the CV part is taken to come first.
			ExtractFullCvValue(variableNode, out int iCV, out int iPI, out int iSI, cvFirstForIndexedCV ?? true, strFilePath);
			jmriVar.CV = iCV;
			jmriVar.PrimaryIndex = iPI;
			jmriVar.SecondaryIndex = iSI;
			jmriVar.Label = GetLabelFromAttributeOrElement(variableNode);
			// -1 for minOut means no output, and SaveFile omits -1 values.
			jmriVar.DefaultValue = GetAttributeSafelyInt(variableNode, XML_ATT_VALUE_DEF, 0, strFilePath);
			jmriVar.DecoderOutput = GetAttributeSafelyInt(variableNode, XML_ATT_MIN_OUT, -1, strFilePath);

			// decVal is used when both decVal and indexedVal are present.
			XmlNode valueNode = variableNode.SelectSingleNode(XML_NODE_DECVAL) ?? variableNode.SelectSingleNode(XML_NODE_INDEXEDVAL);
			if (valueNode != null)
			{
				jmriVar.MinimumValue = GetAttributeSafelyInt(valueNode, XML_ATT_VALUE_MIN, 0, strFilePath);
				// The range defaults to 0..255. A minimum not below the maximum is reported but
				// kept as read.
				jmriVar.MaximumValue = GetAttributeSafelyInt(valueNode, XML_ATT_VALUE_MAX, 255, strFilePath);
				if (jmriVar.MinimumValue >= jmriVar.MaximumValue)
					AddErrorStackNotValidFile(strFilePath, string.Format(Properties.Resources.dalDecoderJmriVariableMinMaxValueError, iCV), string.Format("Min : {0}     Max : {1}", jmriVar.MinimumValue, jmriVar.MaximumValue));
			}

			//mask
			if (variableNode.Attributes[XML_ATT_MASK] != null)
				jmriVar.BitUsed = GetAttributeSafelyMask(variableNode, XML_ATT_MASK, strFilePath);

			jmriVar.FunctionName = GetFunctionNameSafely(jmriVar.Label, variableNode, strFilePath);
			return jmriVar;
		}

		/// <summary>
		/// Return pair of values as [CV, PI, SI] from a full CV value as CV for "variable" or as CV.PI.SI for "indexedVariable"
		/// </summary>
		/// <param name="variableNode">Variable node</param>
		/// <param name="cvFirst">cv first or not</param>
		/// <param name="strFilePath">File path</param>
		/// <returns></returns>
		private void ExtractFullCvValue(XmlNode variableNode, out int iCV, out int iPI, out int iSI, bool cvFirst, string strFilePath)
		{
			//the CV value can be "CV.PI.SI" or "CV"
			if (variableNode.Name == XML_NODE_VARIABLE)
			{
				// A "variable" CV may be plain "CV" or a full indexed address. Missing PI or SI
				// parts become -1.
				Utils.ExtractCvPiSiFromAddressFull(GetAttributeSafely(variableNode, XML_ATT_CV), out iCV, out int? iPINull, out int? iSINull, cvFirst);
				iPI = iPINull ?? -1;
				iSI = iSINull ?? -1;
			}
			else if (variableNode.Name == XML_NODE_INDEXED_VARIABLE)
			{
				// An "ivariable" carries CV, PI and SI as separate attributes. Missing or invalid
				// ones become -1.
				iCV = GetAttributeSafelyInt(variableNode, XML_ATT_CV, -1, strFilePath);
				iPI = GetAttributeSafelyInt(variableNode, XML_ATT_PI, -1, strFilePath);
				iSI = GetAttributeSafelyInt(variableNode, XML_ATT_SI, -1, strFilePath);
			}
			else
			{
				AddErrorStackNotValidFile(strFilePath, string.Format(Properties.Resources.dalDecoderJmriXmlVariableFullCvAddressNotValid, variableNode.Name));
				// Any other element gives CV 0 and records an error.
				iCV = 0;
				iPI = -1;
				iSI = -1;
			}
		}

		/// <summary>
		/// Get the path from an include node
		/// </summary>
		/// <param name="xmlNode">XML node</param>
		/// <returns></returns>
		private string GetPathFromIncludeAttribute(XmlNode xmlNode)
		{
			// Maps the include reference from the JMRI site prefix to the local decoders folder
			// and converts '/' to the platform separator.
			return GetAttributeSafely(xmlNode, "href").Replace("http://jmri.org/xml/decoders", _strDecodersFolderPath).Replace('/', Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Get the label from the attribute or from the element
		/// </summary>
		/// <param name="node">Node</param>
		/// <returns></returns>
		private string GetLabelFromAttributeOrElement(XmlNode node)
		{
			string labelAttribute = GetAttributeSafely(node, XML_ATT_LABEL);
			//if no attribute named label, test the element with the same name
			if (labelAttribute != "")
				return labelAttribute;

			// Lookup order is the label attribute, then a French label child element, then the
			// item attribute, else "".
			XmlNode labelNode = node.SelectSingleNode(XML_ATT_LABEL + "[" + "lang('fr')" + "]");
			if (labelNode != null)
				return labelNode.InnerText;

			string itemAttribute = GetAttributeSafely(node, XML_ATT_ITEM);
			if (itemAttribute != "")
				return itemAttribute;

			return "";
		}

		private void WriteMaskAttribute(ref XmlTextWriter xmlWriter, BitArray bitArray)
		{
			// An all-false mask writes no attribute, so reloading leaves BitUsed unset.
			if (bitArray[0] == false && bitArray[1] == false && bitArray[2] == false && bitArray[3] == false &&
				 bitArray[4] == false && bitArray[5] == false && bitArray[6] == false && bitArray[7] == false)
				return;

			string strMask = "";
			for (int i = 0; i < 8; i++)
			{
				if (bitArray[i] == true)
					strMask += "V";
				else
					strMask += "X";
			}
			xmlWriter.WriteAttributeString(XML_ATT_MASK, strMask);
		}

		private void WriteFullCvValue(ref XmlTextWriter xmlWriter, JmriVariable jmriVar, bool? cvFirst)
		{
			// Opens the ivariable element. The caller closes it with the same WriteEndElement that
			// closes a plain variable.
			xmlWriter.WriteStartElement(XML_NODE_INDEXED_VARIABLE);
			bool bCvFirst = cvFirst ?? true;
			// A PI or SI of -1 is passed as null and so left out of the CVName address.
			string strFullCvValueAsDef = Utils.BuildCvAddressFull(jmriVar.CV, jmriVar.PrimaryIndex == -1 ? (int?)null : jmriVar.PrimaryIndex, jmriVar.SecondaryIndex == -1 ? (int?)null : jmriVar.SecondaryIndex, bCvFirst);
			xmlWriter.WriteAttributeString(XML_ATT_CV_NAME, strFullCvValueAsDef);

			if (jmriVar.PrimaryIndex != -1)
				xmlWriter.WriteAttributeString(XML_ATT_PI, jmriVar.PrimaryIndex.ToString());

			if (jmriVar.SecondaryIndex != -1)
				xmlWriter.WriteAttributeString(XML_ATT_SI, jmriVar.SecondaryIndex.ToString());
		}

		private List<JmriVariable> ExtractIncludePathAndLoadVariables(XmlNode node, string strXmlFilePath, JmriDccDecoder currentDecoder)
		{
			string strFile = GetPathFromIncludeAttribute(node);
			// Included files are loaded as non-top files, so their root element is taken to be
			// "variables".
			List<JmriVariable> listVariables = ProcessXmlIncludeForVariables(strFile, currentDecoder, false);
			if (listVariables != null)
				return listVariables;

			// A null result means the include could not be loaded. The error is recorded against
			// the including file, and an empty list lets loading continue.
			AddErrorStackNotValidFile(strXmlFilePath, string.Format(Properties.Resources.dalDecoderJmriXmlIncludeFileError, strFile));
			return new List<JmriVariable>();
		}

		private List<JmriVariable> ProcessXmlIncludeForVariables(string strXmlFilePath, JmriDccDecoder currentDecoder, bool isTopXmlFile)
		{
			List<JmriVariable> listJmriVariables = new List<JmriVariable>();
			XmlDocument xmlDecoderDoc;
			try
			{
				xmlDecoderDoc = new XmlDocument();
				// Without a resolver, the DTD and external entities are not fetched.
				xmlDecoderDoc.XmlResolver = null; //XmlResolver is set to null so that the DTD is not loaded, http://www.w3.org/TR/html4/loose.dtd
				xmlDecoderDoc.Load(strXmlFilePath);
			}
			catch (Exception) { return null; }

			//the variables node
			//definition: the call to SelectSingleNode() is really heavy in speed, hence the alternative way.
			//            if current doc is called from the top, find the 'variables' node else it is the variables node. 
			XmlNode variablesNode;
			// A top file keeps variables under decoder-config/decoder. LoadFile has already
			// checked that the decoder node exists before calling this.
			if (isTopXmlFile)
				variablesNode = xmlDecoderDoc.SelectSingleNode(XML_NODE_DECODER).SelectSingleNode(XML_NODE_VARIABLES);
			else
				variablesNode = xmlDecoderDoc.SelectSingleNode(XML_NODE_VARIABLES);
			if (variablesNode == null) //perhaps the XML file doesn't have any variables
				return listJmriVariables;

			//variables
			foreach (XmlNode node in variablesNode.SelectNodes(XML_NODE_VARIABLE))
			{
				JmriVariable jmriVar = GetJmriVariable(node, currentDecoder.IndexedFirstCV, strXmlFilePath);
				listJmriVariables.Add(jmriVar);
			}
			//Indexed variables
			foreach (XmlNode node in variablesNode.SelectNodes(XML_NODE_INDEXED_VARIABLE))
			{
				JmriVariable jmriVar = GetJmriVariable(node, currentDecoder.IndexedFirstCV, strXmlFilePath);
				listJmriVariables.Add(jmriVar);
			}
			//the CVTable speed curve
			foreach (XmlNode tableNode in variablesNode.SelectNodes(XML_NODE_VARIABLES))
				foreach (XmlNode node in tableNode.SelectNodes(XML_NODE_VARIABLE))
				{
					JmriVariable jmriVar = GetJmriVariable(node, currentDecoder.IndexedFirstCV, strXmlFilePath);
					listJmriVariables.Add(jmriVar);
				}
			//the 'include' node
			if (variablesNode.InnerXml.Contains("xi:include"))
				foreach (XmlNode child in variablesNode.ChildNodes)
				{
					if (child.Name.Contains("xi:include"))
					{
						listJmriVariables.AddRange(ExtractIncludePathAndLoadVariables(child, strXmlFilePath, currentDecoder));
					}
					if (child.Name.Contains(XML_NODE_VARIABLES)) {
						//get the "exclude" and "variables-noname" names
						XmlAttribute attExclude = child.Attributes[XML_ATT_EXCLUDE];
						// A nested variables block is loaded only when it has an exclude attribute
						// different from the family. Without that attribute nothing inside it is
						// loaded, and only its first child is checked for an include.
						if (attExclude != null && attExclude.Value != currentDecoder.Family) //for Lenz Silver only (actually)
						{
							XmlNode variablesFirst = child.FirstChild;
							if (variablesFirst.Name.Contains("xi:include"))
							{
								listJmriVariables.AddRange(ExtractIncludePathAndLoadVariables(variablesFirst, strXmlFilePath, currentDecoder));
							}
						}
					}
				}

			return listJmriVariables;
		}

		/// <summary>
		/// Load a file and process it
		/// </summary>
		/// <param name="strFilePath">File path</param>
		/// <returns></returns>
		public JmriDccDecoder LoadFile(string strFilePath)
		{
			//loading XML file
			JmriDccDecoder jmriDecoder = new JmriDccDecoder();
			XmlDocument xmlDecoderDoc;
			try
			{
				xmlDecoderDoc = new XmlDocument();
				xmlDecoderDoc.XmlResolver = null; //XmlResolver is set to null so that the DTD is not loaded, http://www.w3.org/TR/html4/loose.dtd
				xmlDecoderDoc.Load(strFilePath);
			}
			catch (Exception exc)
			{
				AddErrorStackNotValidFile(strFilePath, exc.Message);
				return null;
			}

			jmriDecoder.FilePath = strFilePath;
			
			//the version part
			XmlNode xmlNodeVersion = xmlDecoderDoc.SelectSingleNode(XML_NODE_ROOT_DECOD_CONFIG + @"/" + XML_NODE_VERSION);
			if (xmlNodeVersion != null)
				jmriDecoder.Author = GetAttributeSafely(xmlNodeVersion, XML_ATT_AUTHOR);

			//the decoder part
			XmlNode xmlNodeDecoder = xmlDecoderDoc.SelectSingleNode(XML_NODE_DECODER);
			// A missing decoder node is treated as an ignored file with a warning, not as an
			// error.
			if (xmlNodeDecoder == null)//old XML file. Useless, file ignored
			{
				DALDccDecoderJmriLoadingError jmriError = new DALDccDecoderJmriLoadingError(string.Format(Properties.Resources.dalDecoderJmriIgnoredFile, Path.GetFileName(strFilePath)));
				jmriError.Status = TreeViewReportStatus.Warning; //warning
				_listLoadingErrorStack.Add(jmriError);
				return null;
			}

			//decoder node
			XmlNode xmlNodeFamily = xmlNodeDecoder.SelectSingleNode(XML_NODE_FAMILY);
			if (xmlNodeFamily == null)
			{
				AddErrorStackNotValidFile(strFilePath, string.Format(Properties.Resources.dalDecoderJmriXmlNodeNotFound, XML_NODE_FAMILY));
				return null;
			}
			jmriDecoder.Family = GetAttributeSafely(xmlNodeFamily, XML_ATT_NAME);
			jmriDecoder.Manufacturer = GetAttributeSafely(xmlNodeFamily, XML_ATT_MFG);
			// -9999 and 9999 mark a missing version ID. When only one is given, both take its
			// value: lowVersionID="5" alone gives 5..5, and neither gives -9999..9999.
			jmriDecoder.VersionLowID = GetAttributeSafelyInt(xmlNodeFamily, XML_ATT_LOW_VERSION_ID, -9999, strFilePath);
			jmriDecoder.VersionHighID = GetAttributeSafelyInt(xmlNodeFamily, XML_ATT_HIGH_VERSION_ID, 9999, strFilePath);
			if (jmriDecoder.VersionLowID == -9999 && jmriDecoder.VersionHighID != 9999)
				jmriDecoder.VersionLowID = jmriDecoder.VersionHighID;
			else if (jmriDecoder.VersionLowID != -9999 && jmriDecoder.VersionHighID == 9999)
				jmriDecoder.VersionHighID = jmriDecoder.VersionLowID;

			// At least one model is required, otherwise the file is rejected.
			if (xmlNodeFamily.SelectSingleNode(XML_NODE_MODEL) == null)
			{
				AddErrorStackNotValidFile(strFilePath, string.Format(Properties.Resources.dalDecoderJmriXmlNodeNotFound, XML_NODE_MODEL));
				return null;
			}
			foreach (XmlNode node in xmlNodeFamily.SelectNodes(XML_NODE_MODEL))
			{
				JmriModel jmriModel = new JmriModel();
				jmriModel.Name = GetAttributeSafely(node, XML_ATT_MODEL);
				jmriModel.MaxInputVolts = GetAttributeSafely(node, "maxInputVolts");
				jmriModel.MaxMotorCurrent = GetAttributeSafely(node, "maxMotorCurrent");
				// NumberOfFunctions defaults to 4 when the attribute is missing or invalid.
				jmriModel.NumberOfFunctions = GetAttributeSafelyInt(node, XML_ATT_NUM_FNS, 4, strFilePath);

				foreach (XmlNode childNode in node.SelectNodes(XML_NODE_OUTPUT))
				{
					JmriOutput jmriOutput = new JmriOutput();
					jmriOutput.Name = GetAttributeSafely(childNode, XML_ATT_NAME);
					jmriOutput.Label = GetAttributeSafely(childNode, XML_ATT_LABEL);
					jmriOutput.MaxCurrent = GetAttributeSafely(childNode, XML_ATT_MAX_CURRENT);
					jmriModel.ListOutput.Add(jmriOutput);
				}

				jmriDecoder.ListModels.Add(jmriModel);
			}

			//resets
			XmlNode resetsNode = xmlNodeDecoder.SelectSingleNode(XML_NODE_RESETS);
			// Missing resets only produces a warning, and the decoder still loads.
			if (resetsNode == null)
			{
				AddWarningStackIncompleteFile(strFilePath, string.Format(Properties.Resources.dalDecoderJmriXmlNodeNotFound, XML_NODE_RESETS));
			} else
			{
				//factReset
				foreach (XmlNode node in resetsNode.SelectNodes(XML_NODE_FACT_RESET))
				{
					JmriFactReset jmriFactReset = new JmriFactReset(GetAttributeSafelyInt(node, XML_ATT_RESET_CV, 0, strFilePath), GetAttributeSafelyInt(node, XML_ATT_RESET_DEF, 0, strFilePath));
					jmriFactReset.Label = GetAttributeSafely(node, XML_ATT_RESET_LABEL);
					jmriDecoder.ListFactoryResets.Add(jmriFactReset);
				}
				//iFactReset
				foreach (XmlNode node in resetsNode.SelectNodes("i" + XML_NODE_FACT_RESET))
				{
					//the "CVpisi" is not used (pay attention to it => JmriDccActionListRefreshAttr)
					JmriFactReset jmriFactReset = new JmriFactReset(GetAttributeSafelyInt(node, XML_ATT_RESET_CV, 0, strFilePath), GetAttributeSafelyInt(node, XML_ATT_PI, -1, strFilePath), GetAttributeSafelyInt(node, XML_ATT_SI, -1, strFilePath), GetAttributeSafelyInt(node, XML_ATT_RESET_DEF, 0, strFilePath));
					jmriFactReset.Label = GetAttributeSafely(node, XML_ATT_RESET_LABEL);
					jmriDecoder.ListFactoryResets.Add(jmriFactReset);
				}
			}
			

			//variables
			XmlNode variablesNode = xmlNodeDecoder.SelectSingleNode(XML_NODE_VARIABLES);
			// A missing variables node rejects the file.
			if (variablesNode == null)
			{
				AddErrorStackNotValidFile(strFilePath, string.Format(Properties.Resources.dalDecoderJmriXmlNodeNotFound, XML_NODE_VARIABLES));
				return null;
			}
			//ex. PI(29), SI(31), indexed CV first
			foreach (XmlNode node in variablesNode.SelectNodes(XML_NODE_CONST))
			{
				if (GetAttributeSafely(node, XML_ATT_LABEL) == XML_ATT_PI_CV || GetAttributeSafely(node, XML_ATT_ITEM) == XML_ATT_PI_CV)
					jmriDecoder.PrimaryIndexCV = GetAttributeSafelyInt(node, XML_ATT_VALUE_DEF, 0, strFilePath);
				if (GetAttributeSafely(node, XML_ATT_LABEL) == XML_ATT_SI_CV || GetAttributeSafely(node, XML_ATT_ITEM) == XML_ATT_SI_CV)
					jmriDecoder.SecondaryIndexCV = GetAttributeSafelyInt(node, XML_ATT_VALUE_DEF, 0, strFilePath);
				if (GetAttributeSafely(node, XML_ATT_LABEL) == XML_ATT_CVFIRST || GetAttributeSafely(node, XML_ATT_ITEM) == XML_ATT_CVFIRST)
					jmriDecoder.IndexedFirstCV = string.Equals(GetAttributeSafely(node, XML_ATT_VALUE_DEF), "true", StringComparison.OrdinalIgnoreCase);
			}
			//described as node in capability, for example NCE Nixie Decoder
			if (!jmriDecoder.PrimaryIndexCV.HasValue)
			{
				XmlNode nodeProg = xmlNodeDecoder.SelectSingleNode(XML_NODE_PROGRAMMING);
				if (nodeProg != null)
				{
					foreach (XmlNode nodeCapa in nodeProg.SelectNodes(XML_NODE_CAPABILITY))
						foreach (XmlNode node in nodeCapa.SelectNodes(XML_NODE_PARAMETER))
						{
							if (GetAttributeSafely(node, XML_ATT_NAME) == XML_ATT_PI)
								jmriDecoder.PrimaryIndexCV = GetInnerTextSafelyInt(node, 0, strFilePath);
							if (GetAttributeSafely(node, XML_ATT_NAME) == XML_ATT_SI)
								jmriDecoder.SecondaryIndexCV = GetInnerTextSafelyInt(node, 0, strFilePath);
							if (GetAttributeSafely(node, XML_ATT_NAME) == XML_ATT_CVFIRST)
								jmriDecoder.IndexedFirstCV = string.Equals(node.InnerText, "true", StringComparison.OrdinalIgnoreCase);
						}
				}
			}

			//first CV XML file
			List<JmriVariable> listVariablesCv = ProcessXmlIncludeForVariables(strFilePath, jmriDecoder, true);
			if (listVariablesCv != null)
				jmriDecoder.ListVariablesCV.AddRange(listVariablesCv);

			// Sorting runs after includes, so variables from included files are ordered with the
			// rest.
			jmriDecoder.ListVariablesCV.Sort(new JmriVariableComparer());

			// A variable found by the "Speed Table" label gives the first table CV. Otherwise a
			// speedTableVal marker under a direct top-level "variable" gives it, through its
			// parent's CV.
			jmriDecoder.StandardSpeedCurve = jmriDecoder.ListVariablesCV.Exists(JmriVariable.ByLabel("Speed Table"));
			if (jmriDecoder.StandardSpeedCurve)
			{
				jmriDecoder.FirstCvForSpeedTable = jmriDecoder.ListVariablesCV.Find(JmriVariable.ByLabel("Speed Table")).CV;
			}
			else
			{
				XmlNode speedTableValNode = variablesNode.SelectSingleNode(XML_NODE_VARIABLE + "/" + XML_NODE_SPEEDTABLE);
				if (speedTableValNode != null)
				{
					jmriDecoder.FirstCvForSpeedTable = GetAttributeSafelyInt(speedTableValNode.ParentNode, XML_ATT_CV, -1, strFilePath);
					jmriDecoder.StandardSpeedCurve = true;
				}
			}

			//standard mapping functions (no exception handled)
			JmriVariable cvFunctions_33 = jmriDecoder.ListVariablesCV.Find(JmriVariable.ByCvNumber(33));
			if (cvFunctions_33 != null && cvFunctions_33.FunctionName != null)
				jmriDecoder.StandardMappingFunctions = true;
			else
				jmriDecoder.StandardMappingFunctions = false;

			// Basic speed curve requires all of CV 3, 4 and 5.
			jmriDecoder.StandardBasicSpeedCurve = jmriDecoder.ContainsCV(3) && jmriDecoder.ContainsCV(4) && jmriDecoder.ContainsCV(5);

			return jmriDecoder;
		}

		/// <summary>
		/// Load files
		/// </summary>
		/// <param name="filesToLoad">Files to load</param>
		/// <returns></returns>
		private List<JmriDccDecoder> LoadFiles(string[] filesToLoad)
		{
			List<JmriDccDecoder> listDecoders = new List<JmriDccDecoder>();
			// Cleared so an earlier stop request does not abort this run. The flag is checked
			// after each file, so the current file is finished and counted.
			_stopLoadingFile = false; //reset
			foreach (string strFileName in filesToLoad)
			{
				JmriDccDecoder jmriDecoder = LoadFile(strFileName);
				if (jmriDecoder != null)
					listDecoders.Add(jmriDecoder);

				// The progress bar also advances for files that failed to load.
				if (_progBar != null)
					_progBar.Value++;

				if (_stopLoadingFile)
					break;	//stop the loading if asked
			}

			return listDecoders;
		}


		/// <summary>
		/// Load all files
		/// </summary>
		/// <param name="clearPreviousLoadingError">Clear previous error or not</param>
		/// <param name="excludedDecoders">Decoders excluded from loading</param>
		/// <returns></returns>
		public List<JmriDccDecoder> LoadAllFiles(bool clearPreviousLoadingError, string[] excludedDecoders = null)
		{
			//clear errors
			if (clearPreviousLoadingError)
				_listLoadingErrorStack.Clear();

			//progress bar re-initialized
			if (_progBar != null)
			{
				_progBar.MinimumValue = 0;
				_progBar.Value = 0;
			}

			//load the files
			if (!Directory.Exists(_strDecodersFolderPath))
			{
				_listLoadingErrorStack.Add(new DALDccDecoderJmriLoadingError(string.Format(Properties.Resources.dalDecoderJmriFolderNotValid, _strDecodersFolderPath)));
				return new List<JmriDccDecoder>();
			}
			// Only .xml files directly in the folder are loaded as decoders. Included files
			// elsewhere are read only through includes.
			string[] arrayFilesPathAllDecs = Directory.GetFiles(_strDecodersFolderPath, "*.xml", SearchOption.TopDirectoryOnly);
			List<string> listFilePathToLoad = new List<string>();
			if (excludedDecoders == null)
			{
				listFilePathToLoad = new List<string>(arrayFilesPathAllDecs);
			}
			else
			{
				// Exclusions match by exact path string, so they must use the same form
				// Directory.GetFiles returns. Each match is removed once used.
				List<string> listFilePathToExclude = new List<string>(excludedDecoders);
				foreach (string filePath in arrayFilesPathAllDecs)
				{
					if (!listFilePathToExclude.Contains(filePath))
						listFilePathToLoad.Add(filePath);
					else
						listFilePathToExclude.Remove(filePath);
				}
			}
			if (_progBar != null)
				_progBar.MaximumValue = listFilePathToLoad.Count;
			return LoadFiles(listFilePathToLoad.ToArray());
		}

		/// <summary>
		/// Load files for fast loading
		/// Clear the actual loading error stack
		/// Do not clear the members and reuse the instance members
		/// </summary>
		/// <param name="filesToLoad">Files to load</param>
		/// <returns></returns>
		public List<JmriDccDecoder> LoadFilesForFastLoad(string[] filesToLoad)
		{
			//clear errors
			_listLoadingErrorStack.Clear();

			//progress bar re-initialized
			if (_progBar != null)
			{
				_progBar.MinimumValue= 0;
				_progBar.Value = 0;
			}

			//load the files
			return LoadFiles(filesToLoad);
		}

		/// <summary>
		/// Save the data file onto disk
		/// </summary>
		/// <param name="strFilePath">File path</param>
		/// <param name="jmriDecoder">Decoder to save</param>
		/// <param name="strAuthor">Author name</param>
		public void SaveFile(string strFilePath, JmriDccDecoder jmriDecoder, string strAuthor, int? modelVersionID, int? speedTableFirstCV)
		{
			// sorting the list and/or adding indexed variables
			jmriDecoder.ListVariablesCV.Sort(new JmriVariableComparer());

			// The file is created or overwritten immediately. The finally closes it even when
			// writing fails part way, which leaves a partial file.
			XmlTextWriter xmlWriter = new XmlTextWriter(strFilePath, Encoding.UTF8);
			xmlWriter.Formatting = Formatting.Indented;
			try
			{

			// start document	
			xmlWriter.WriteStartDocument();
			xmlWriter.WriteComment("Written by JmriDecoderBuilder. Jean Martin [contact@decoderbuilder.example]. No copyright 2020 ;)");
			xmlWriter.WriteComment("==========================================================================================");
			xmlWriter.WriteComment("This file is built WITHOUT ANY WARRANTY ! It complies with the Dcc Center and SHOULD complies with JMRI too.");
			
			xmlWriter.WriteStartElement(XML_NODE_ROOT_DECOD_CONFIG);

			//version info
			xmlWriter.WriteStartElement(XML_NODE_VERSION);
			xmlWriter.WriteAttributeString(XML_ATT_AUTHOR, strAuthor);
			xmlWriter.WriteAttributeString(XML_ATT_VERISON, "1");
			// lastUpdated is written in yyyyMMdd form.
			xmlWriter.WriteAttributeString(XML_ATT_LASTUPDATED, string.Format("{0:yyyyMMdd}", DateTime.Today));
			xmlWriter.WriteEndElement();

			//decoder info
			xmlWriter.WriteStartElement(XML_NODE_ROOT_DECOD);
				xmlWriter.WriteStartElement(XML_NODE_FAMILY);
				xmlWriter.WriteAttributeString(XML_ATT_NAME, jmriDecoder.Family);
				xmlWriter.WriteAttributeString(XML_ATT_MFG, jmriDecoder.Manufacturer);

				//models (only one allowed yet)
				xmlWriter.WriteStartElement(XML_NODE_MODEL);
				xmlWriter.WriteAttributeString(XML_ATT_MODEL, jmriDecoder.ListModels[0].Name);
				if (jmriDecoder.ListModels[0].ListOutput != null)
					xmlWriter.WriteAttributeString(XML_ATT_NUM_OUTS, jmriDecoder.ListModels[0].ListOutput.Count.ToString());
				xmlWriter.WriteAttributeString(XML_ATT_NUM_FNS, jmriDecoder.ListModels[0].NumberOfFunctions.ToString());
				// Only the low version ID is written. On reload, LoadFile copies it to the high
				// ID.
				if (modelVersionID != null)
					xmlWriter.WriteAttributeString(XML_ATT_LOW_VERSION_ID, ((int)modelVersionID).ToString());

				//decoder outputs
				foreach (JmriOutput jmriOutput in jmriDecoder.ListModels[0].ListOutput)
				{
					xmlWriter.WriteStartElement(XML_NODE_OUTPUT);
					xmlWriter.WriteAttributeString(XML_ATT_NAME, jmriOutput.Name);
					xmlWriter.WriteAttributeString(XML_ATT_LABEL, jmriOutput.Label);
					xmlWriter.WriteAttributeString(XML_ATT_MAX_CURRENT, jmriOutput.MaxCurrent);
					xmlWriter.WriteEndElement(); //</output>
				}

				xmlWriter.WriteEndElement(); //</model>
				xmlWriter.WriteEndElement(); //</family>

				//variables
				xmlWriter.WriteStartElement(XML_NODE_VARIABLES);

					//PIs & SIs, first check IndexedFirst
					if (jmriDecoder.PrimaryIndexCV != null)
					{
						// Written with the item attribute. LoadFile accepts either label or item.
						xmlWriter.WriteStartElement(XML_NODE_CONST);
						xmlWriter.WriteAttributeString(XML_ATT_ITEM, XML_ATT_PI_CV);
						xmlWriter.WriteAttributeString(XML_ATT_VALUE_DEF, ((int)jmriDecoder.PrimaryIndexCV).ToString());
						xmlWriter.WriteAttributeString(XML_ATT_COMMENT, "CV used for Primary Index");
						xmlWriter.WriteEndElement();
					}
					if (jmriDecoder.SecondaryIndexCV != null)
					{
						xmlWriter.WriteStartElement(XML_NODE_CONST);
						xmlWriter.WriteAttributeString(XML_ATT_ITEM, XML_ATT_SI_CV);
						xmlWriter.WriteAttributeString(XML_ATT_VALUE_DEF, ((int)jmriDecoder.SecondaryIndexCV).ToString());
						xmlWriter.WriteAttributeString(XML_ATT_COMMENT, "CV used for Secondary Index");
						xmlWriter.WriteEndElement();
					}
					if (jmriDecoder.IndexedFirstCV != null)
					{
						xmlWriter.WriteStartElement(XML_NODE_CONST);
						xmlWriter.WriteAttributeString(XML_ATT_ITEM, XML_ATT_CVFIRST);
						// bool.ToString gives "True" or "False", which LoadFile reads back because
						// its comparison ignores letter case.
						xmlWriter.WriteAttributeString(XML_ATT_VALUE_DEF, ((bool)jmriDecoder.IndexedFirstCV).ToString());
						xmlWriter.WriteAttributeString(XML_ATT_COMMENT, "If TRUE syntax is [CV].[PI].[SI] else it is [PI].[SI].[CV]");
						xmlWriter.WriteEndElement();
					}

				foreach (JmriVariable jmriVar in jmriDecoder.ListVariablesCV)
				{
					string strXmlNode;
					// A plain CV becomes "variable" with decVal, and an indexed CV becomes
					// "ivariable" with indexedVal. Both elements are closed at the end of this
					// loop.
					if (Utils.IsIndexedVariableCV(jmriVar.CvAddressFull) == false)
					{
						xmlWriter.WriteStartElement(XML_NODE_VARIABLE);
						strXmlNode = XML_NODE_DECVAL;
					} else
					{
						strXmlNode = XML_NODE_INDEXEDVAL;
						WriteFullCvValue(ref xmlWriter, jmriVar, jmriDecoder.IndexedFirstCV);
					}

					//parameters
					xmlWriter.WriteAttributeString(XML_ATT_LABEL, jmriVar.Label);
					xmlWriter.WriteAttributeString(XML_ATT_CV, jmriVar.CV.ToString());
					//mask
					WriteMaskAttribute(ref xmlWriter, jmriVar.BitUsed);
					// -1 marks an unset value, which is omitted from the file.
					if (jmriVar.DefaultValue != -1)
						xmlWriter.WriteAttributeString(XML_ATT_VALUE_DEF, jmriVar.DefaultValue.ToString());
					if (jmriVar.DecoderOutput != -1)
						xmlWriter.WriteAttributeString(XML_ATT_MIN_OUT, jmriVar.DecoderOutput.ToString());

					//min & max value
					if (jmriVar.MinimumValue != -1 || jmriVar.MaximumValue != -1)
					{
						xmlWriter.WriteStartElement(strXmlNode);
						if (jmriVar.MinimumValue != -1)
							xmlWriter.WriteAttributeString(XML_ATT_VALUE_MIN, jmriVar.MinimumValue.ToString());
						if (jmriVar.MaximumValue != -1)
							xmlWriter.WriteAttributeString(XML_ATT_VALUE_MAX, jmriVar.MaximumValue.ToString());
						xmlWriter.WriteEndElement();
					}

					//first CV for speed table
					if (speedTableFirstCV != null && jmriVar.CV == (int)speedTableFirstCV)
					{
						xmlWriter.WriteStartElement(XML_NODE_SPEEDTABLE);
						xmlWriter.WriteEndElement();
					}
					xmlWriter.WriteEndElement(); //</variable>
				}

			xmlWriter.WriteEndElement(); //</variables>

			//resets (only one allowed)
			if (jmriDecoder.ListFactoryResets.Count != 0)
			{
				xmlWriter.WriteStartElement(XML_NODE_RESETS);
				xmlWriter.WriteStartElement(XML_NODE_FACT_RESET);
				xmlWriter.WriteAttributeString(XML_ATT_RESET_LABEL, jmriDecoder.ListFactoryResets[0].Label);
				xmlWriter.WriteAttributeString(XML_ATT_RESET_CV, jmriDecoder.ListFactoryResets[0].DccAction.CvAddress.ToString());
				xmlWriter.WriteAttributeString(XML_ATT_RESET_DEF, jmriDecoder.ListFactoryResets[0].DccAction.CvValue.ToString());
				xmlWriter.WriteEndElement();
			}
			// Closes the decoder element.
			xmlWriter.WriteEndElement();

			xmlWriter.WriteEndElement(); //</decoder-config>
			}
			finally
			{
				xmlWriter.Close();
			}
		}
		
		/// <summary>
		/// Get the loading error stack for error reporting
		/// </summary>
		public List<DALDccDecoderJmriLoadingError> LoadingErrorStack
		{
			get { return _listLoadingErrorStack; }
		}

		/// <summary>
		/// Ask to stop loading files from LoadAllFiles
		/// </summary>
		public void StopLoadingFile()
		{
			_stopLoadingFile = true;
		}
	}
}
