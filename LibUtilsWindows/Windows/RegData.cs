/*
 * Read-only description of one registry setting: its enum identifier, its key path, its default
 * value and whether a failed read shows a message box.
 */
using System;

namespace ElviMex.Utils.Windows
{
    public class RegData
    {
        private Enum m_eRegKey;
        private string m_strKeyPath;
        private object m_objDefValue;
        private Type m_TypeValue;
        private TypeCode m_TypeCodeValue;
        private bool m_bShowMsg;

        /// <summary>
        /// objDefValue must be non-null because its runtime type is read here. RegEdit compares
        /// that type against every later typed read or write of this setting.
        /// </summary>
        public RegData(Enum regKey, string strKeypath, object objDefValue, bool bShowMsg)
        {
            m_eRegKey = regKey;
            m_strKeyPath = strKeypath;
            m_objDefValue = objDefValue;
            m_TypeValue = objDefValue.GetType();
            // The TypeCode lets RegEdit pick how to format the default in its not-found message
            // (integer, string, boolean or other).
            m_TypeCodeValue = Type.GetTypeCode(m_TypeValue);
            m_bShowMsg = bShowMsg;
        }

        public Enum pKeyID
        {
            get { return m_eRegKey; }
        }

        public string pKeyPath
        {
            get { return m_strKeyPath; }
        }

        public object pDefValue
        {
            get { return m_objDefValue; }
        }

        public Type pValueType
        {
            get { return m_TypeValue; }
        }

        public TypeCode pValueTypeCode
        {
            get { return m_TypeCodeValue; }
        }

        public bool pShowMsg
        {
            get { return m_bShowMsg; }
        }
    }
}
