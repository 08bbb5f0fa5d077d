/*
 * Describes one external user's email, logon name and password as three read-only strings set only
 * through the three-argument constructor. The fields carry C2EncryptedAttribute and are filled on
 * deserialization by the C2EncryptedBase constructor through ISerializable. After that, an empty
 * logon name is replaced by the email.
 */
using System;
using Microsoft.Exchange.WebServices.Data;
using System.Runtime.Serialization;
using C2Common.Crypt;

namespace PRINELOR
{
    [Serializable]
    public class CExternalUserDesc : C2EncryptedBase, ISerializable
    {
        /* ---- Constructors region ---- */
        #region Constructors
        public CExternalUserDesc()
        { }
        /// <summary>
        /// The arguments are stored as given, without trimming or null checks. Passing null leaves
        /// a field null rather than the "" set by its initializer.
        /// </summary>
        public CExternalUserDesc(string strEmail, string strLogonName, string strPassword)
        {
            m_strEmail = strEmail;            
            m_strLogonName = strLogonName;
            m_strPassword = strPassword;
        }
        #endregion
        /* ---- Constructors region ---- */

        /* ---- Public Attributes region ---- */
        #region Public Attributes
        public string Email
        {
            get { return (m_strEmail); }
        }
        public string LogonName
        {
            get { return (m_strLogonName); }
        }
        public string Password
        {
            get { return (m_strPassword); }
        }
        /// <summary>
        /// True only when all three are blank. Email and logon name are trimmed, but the password
        /// is not. For example, email "  ", logon "" and password "" give true, while password " "
        /// gives false.
        /// </summary>
        public bool Empty
        {
            get
            {
                return (string.IsNullOrEmpty(m_strEmail.Trim()) && string.IsNullOrEmpty(m_strPassword) && string.IsNullOrEmpty(m_strLogonName.Trim()));
            }
        }
        #endregion
        /* ---- Public Attributes region ---- */

        /* ---- Protected Fields ---- */
        #region Protected Fields
        [C2EncryptedAttribute("UserName")]
        protected string m_strEmail = "";
        [C2EncryptedAttribute("LogonName")]
        protected string m_strLogonName = "";
        [C2EncryptedAttribute("Password", "PasswordClearText")]
        protected string m_strPassword = "";
        #endregion
        /* ---- Protected Fields ---- */

        #region ISerializable overrides
        public CExternalUserDesc(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {			
            // Runs after the base constructor has read the fields. When the logon name is still
            // null or empty, the email is used instead, so LogonName and Email then return the
            // same text.
            if (string.IsNullOrEmpty(m_strLogonName))
            {
                m_strLogonName = m_strEmail;
            }
        }        		
        #endregion
    }
}
