using System;

namespace C2Common.Crypt
{
    /// <summary>
    /// Marks a field that C2EncryptedBase stores encrypted under Name. ClearTextName, when given, is the
    /// name under which older data holds the value unencrypted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class C2EncryptedAttribute : Attribute
    {
        public C2EncryptedAttribute(string strName)
            : this(strName, null)
        {
        }

        public C2EncryptedAttribute(string strName, string strClearTextName)
        {
            Name = strName;
            ClearTextName = strClearTextName;
        }

        public string Name { get; private set; }
        public string ClearTextName { get; private set; }
    }
}
