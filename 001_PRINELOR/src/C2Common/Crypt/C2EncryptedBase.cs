using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;

namespace C2Common.Crypt
{
    /// <summary>
    /// Serializes the string fields marked C2EncryptedAttribute encrypted for the current user
    /// (ProtectedData), each under its attribute's name, and decrypts them when deserialized.
    /// </summary>
    [Serializable]
    public abstract class C2EncryptedBase : ISerializable
    {
        protected C2EncryptedBase()
        {
        }

        /// <summary>Reads each marked field back, or its clear-text value when only that is stored.</summary>
        protected C2EncryptedBase(SerializationInfo info, StreamingContext context)
        {
            // Names are collected first because GetValue throws for a name that is not stored, and
            // SerializationInfo offers no lookup.
            HashSet<string> stored = new HashSet<string>();
            foreach (SerializationEntry entry in info)
            {
                stored.Add(entry.Name);
            }

            foreach (KeyValuePair<FieldInfo, C2EncryptedAttribute> field in EncryptedFields())
            {
                if (stored.Contains(field.Value.Name))
                {
                    // CurrentUser scope: only the Windows user that serialized the data can
                    // decrypt it; for anyone else Unprotect throws.
                    byte[] data = ProtectedData.Unprotect((byte[])info.GetValue(field.Value.Name, typeof(byte[])), null, DataProtectionScope.CurrentUser);
                    field.Key.SetValue(this, Encoding.UTF8.GetString(data));
                }
                else if (field.Value.ClearTextName != null && stored.Contains(field.Value.ClearTextName))
                {
                    field.Key.SetValue(this, info.GetString(field.Value.ClearTextName));
                }
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            foreach (KeyValuePair<FieldInfo, C2EncryptedAttribute> field in EncryptedFields())
            {
                // A null field is stored as "", so it reads back as an empty string, not null.
                string strValue = (string)field.Key.GetValue(this) ?? "";
                info.AddValue(field.Value.Name, ProtectedData.Protect(Encoding.UTF8.GetBytes(strValue), null, DataProtectionScope.CurrentUser));
            }
        }

        private IEnumerable<KeyValuePair<FieldInfo, C2EncryptedAttribute>> EncryptedFields()
        {
            // DeclaredOnly at each level lists every field once; an inherited field listed twice
            // would make AddValue throw on the repeated name.
            for (Type type = GetType(); type != typeof(C2EncryptedBase); type = type.BaseType)
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    C2EncryptedAttribute attribute = (C2EncryptedAttribute)Attribute.GetCustomAttribute(field, typeof(C2EncryptedAttribute));
                    if (attribute != null)
                    {
                        yield return new KeyValuePair<FieldInfo, C2EncryptedAttribute>(field, attribute);
                    }
                }
            }
        }
    }
}
