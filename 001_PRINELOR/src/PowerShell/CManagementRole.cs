using System;
using System.Management.Automation;
using System.Runtime.Serialization;

namespace PRINELOR.PowerShell
{
    /// <summary>
    /// Holds one object from the Get-ManagementRoleAssignment output read by CManagementRolesEnum,
    /// with each output property kept as a CPowerShellExecutorResultValue. The IDynamicProperties
    /// members let callers list, read and write these properties by name through a helper that
    /// receives this instance. CManagementRolesEnum fills a new role this way, one output property
    /// at a time. The object is serializable, and the helper is rebuilt after deserialization.
    /// </summary>
    [Serializable]
    public class CManagementRole : C2Common.Patterns.IDynamicProperties
    {
        /// <summary>
        /// Not serialized with the role, unlike the DynamicProperty members, and made anew when a
        /// role is deserialized. Only the three interface members below use it.
        /// </summary>
        [NonSerialized]
        private C2Common.Patterns.CDynamicPropertiesImpl m_dynamicProps = new C2Common.Patterns.CDynamicPropertiesImpl();

        /// <summary>
        /// Field initializers do not run when the formatter deserializes the object. Without this
        /// method the helper would be null, and PropertyNames, GetPropertyValue and
        /// SetPropertyValue would throw.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            this.m_dynamicProps = new C2Common.Patterns.CDynamicPropertiesImpl();
        }

        /// <summary>
        /// Each property marked DynamicProperty is null until set. A role built by
        /// CManagementRolesEnum gets a value only for output properties whose names
        /// SetPropertyValue accepts; the rest stay null.
        /// </summary>
        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue AssignmentChain { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue AssignmentMethod { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue ConfigReadScope { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue ConfigWriteScope { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue CustomConfigWriteScope { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue CustomRecipientWriteScope { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue DataObject { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue DistinguishedName { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue EffectiveUserName { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue Enabled { get; set; }

        /// <summary>
        /// This ExchangeVersion is the raw PowerShell output value, not the EWS ExchangeVersion
        /// enum that CSettingsExchangeConnection uses.
        /// </summary>
        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue ExchangeVersion { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue Guid { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue Identity { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue IsValid { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue Name{ get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue ObjectCategory { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue ObjectClass { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue OrganizationId { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue OriginatingServer { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue RecipientReadScope { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue RecipientWriteScope { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue Role { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue RoleAssignee { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue RoleAssigneeName { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue RoleAssigneeType { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue RoleAssignmentDelegationType { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue User { get; set; }

        /// <summary>
        /// WhenChanged and WhenCreated each have a separate UTC form, stored as its own output
        /// value; nothing here converts between them.
        /// </summary>
        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue WhenChanged { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue WhenChangedUTC { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue WhenCreated { get; set; }

        [C2Common.Patterns.DynamicProperty]
        public CPowerShellExecutorResultValue WhenCreatedUTC { get; set; }


        /// <summary>
        /// All three members hand this instance and the name or value to the helper, which does the
        /// work; the role itself keeps no table of names.
        /// </summary>
        public string[] PropertyNames { get { return this.m_dynamicProps.PropertyNames(this); } }
        public object GetPropertyValue(string strPropertyName) { return this.m_dynamicProps.GetPropertyValue(this, strPropertyName); }
        /// <summary>
        /// CManagementRolesEnum passes the CPowerShellExecutorResultValue itself as value and
        /// discards any exception this throws, so a failed set for one name does not stop the
        /// others.
        /// </summary>
        public void SetPropertyValue(string strPropertyName, object value) { this.m_dynamicProps.SetPropertyValue(this, strPropertyName, value); }
    }
}
