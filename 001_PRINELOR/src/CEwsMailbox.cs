/*
 * Holds one mailbox's attributes as a flat set of CPowerShellExecutorResultValue properties and
 * exposes them by name through IDynamicProperties. Each typed property is marked with
 * DynamicPropertyAttribute. The three interface members do no work of their own: each passes this
 * instance and its arguments to a CDynamicPropertiesImpl helper kept in a non-serialized field.
 * Because serialization skips that field, the OnDeserialized callback gives a deserialized mailbox
 * a new helper before the by-name access is used. ToString shows the Name value when one is set.
 */
using System;
using System.Runtime.Serialization;
using C2Common.Patterns;
using PRINELOR.PowerShell;

namespace PRINELOR
{
    /// <summary>
    /// Binary serialization stores the hidden backing field of every auto-property below.
    /// Serializing an instance therefore succeeds only if each CPowerShellExecutorResultValue held
    /// in those fields can itself be serialized.
    /// </summary>
    [Serializable]
    public class CEwsMailbox : IDynamicProperties
    {
        /// <summary>
        /// Returns the text of the Name value when Name is set. When Name is null it falls back to
        /// object.ToString, which gives the full type name "PRINELOR.CEwsMailbox". No other
        /// property is consulted, so a mailbox with only Identity set still prints as the type
        /// name.
        /// </summary>
        public override string ToString()
        {
            // Only null is tested here. A Name holding an empty value still takes this branch, and
            // its own ToString result is returned unchanged.
            if (this.Name != null)
                return (this.Name.ToString());
            else
                return (base.ToString());
        }

        /// <summary>
        /// Every property from here down to WindowsLiveID is a plain auto-property of the same type
        /// carrying the same attribute. Each starts as null and holds whatever value is assigned,
        /// with no checks or conversion. A new property follows the same two-line pattern.
        /// </summary>
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue AddressBookPolicy { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue AntispamBypassEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ArchiveDatabase { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ArchiveDomain { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ArchiveGuid { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ArchiveName { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ArchiveQuota { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ArchiveStatus { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ArchiveWarningQuota { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue AuditAdmin { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue AuditDelegate { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue AuditEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue AuditLogAgeLimit { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue AuditOwner { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue CalendarRepairDisabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue CalendarVersionStoreDisabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue Database { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue DeliverToMailboxAndForward { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue DisabledArchiveDatabase { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue DisabledArchiveGuid { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue DistinguishedName { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue DowngradeHighPriorityMessagesEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue EmailAddressPolicyEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue EndDateForRetentionHold { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ExchangeGuid { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ExchangeSecurityDescriptor { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ExchangeUserAccountControl { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ExchangeVersion { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ExternalOofOptions { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ForwardingAddress { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ForwardingSmtpAddress { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue Guid { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ImmutableId { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue Identity { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue IsLinked { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue IsMachineToPersonTextMessagingEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue IsMailboxEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue IsPersonToPersonTextMessagingEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue IsResource { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue IsShared { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue IssueWarningQuota { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue IsValid { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue Languages { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue LinkedMasterAccount { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue LitigationHoldDate { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue LitigationHoldEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue LitigationHoldOwner { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue MailboxMoveBatchName { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue MailboxMoveFlags { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue MailboxMoveRemoteHostName { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue MailboxMoveSourceMDB { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue MailboxMoveStatus { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue MailboxMoveTargetMDB { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue MailboxPlan { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue MailTip { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue MailTipTranslations { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ManagedFolderMailboxPolicy { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue MaxBlockedSenders { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue MaxSafeSenders { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue MessageTrackingReadStatusEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ModeratedBy { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ModerationEnabled { get; set; }
        /// <summary>
        /// ToString reads Name. Renaming or removing Name changes how a mailbox is displayed.
        /// </summary>
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue Name { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ObjectCategory { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ObjectClass { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue Office { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue OfflineAddressBook { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue OrganizationId { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue OriginatingServer { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue PartnerObjectId { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue PersistedCapabilities { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue PoliciesIncluded { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue PoliciesExcluded { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue PrimarySmtpAddress { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ProhibitSendQuota { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ProhibitSendReceiveQuota { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ProtocolSettings { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue QueryBaseDNRestrictionEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RecipientLimits { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RecipientType { get; set; }
       [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RecipientTypeDetails { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ReconciliationId { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RecoverableItemsQuota { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RecoverableItemsWarningQuota { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RejectMessagesFrom { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RejectMessagesFromDLMembers { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RejectMessagesFromSendersOrMembers { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RemoteAccountPolicy { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RemoteRecipientType { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ResourceCapacity { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ResourceCustom { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ResourceType { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RetainDeletedItemsFor { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RetainDeletedItemsUntilBackup { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RetentionComment { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RetentionHoldEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RetentionPolicy { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RetentionUrl { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RequireSenderAuthenticationEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RoleAssignmentPolicy { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue RulesQuota { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue SamAccountName { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue SCLDeleteEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue SCLDeleteThreshold { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue SCLJunkEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue SCLJunkThreshold { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue SCLQuarantineEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue SCLQuarantineThreshold { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue SCLRejectEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue SCLRejectThreshold { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue SendModerationNotifications { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ServerLegacyDN { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ServerName { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue SharingPolicy { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue SingleItemRecoveryEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue SimpleDisplayName { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue SKUAssigned { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue StartDateForRetentionHold { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue ThrottlingPolicy { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue UMDtmfMap { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue UMEnabled { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue UsageLocation { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue UseDatabaseQuotaDefaults { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue UseDatabaseRetentionDefaults { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue UserCertificate { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue UserPrincipalName { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue UserSMimeCertificate { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue WhenMailboxCreated { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue WhenChanged { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue WhenCreated { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue WhenChangedUTC { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue WhenCreatedUTC { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue WindowsEmailAddress { get; set; }
        [DynamicPropertyAttribute]        
        public CPowerShellExecutorResultValue WindowsLiveID { get; set; }

        #region IDynamicProperties Overrides
        /// <summary>
        /// Built on every read by handing this instance to the helper, so the returned array is not
        /// cached by this class.
        /// </summary>
        public string[] PropertyNames
        {
            get
            {
                return (m_dynamicProps.PropertyNames(this));
            }
        }
        /// <summary>
        /// Reading by name goes through the helper with this instance as the target. The class
        /// itself neither checks the name nor casts the result, so the result is an object that the
        /// caller must cast.
        /// </summary>
        public object GetPropertyValue (string strPropertyName)
        {
            return(m_dynamicProps.GetPropertyValue(this, strPropertyName));
        }
        /// <summary>
        /// Writing by name goes through the helper with this instance as the target. Whether an
        /// unknown name or a value of another type is accepted depends on CDynamicPropertiesImpl,
        /// not on this class.
        /// </summary>
        public void SetPropertyValue (string strPropertyName, object value)
        {
            m_dynamicProps.SetPropertyValue(this, strPropertyName, value);
        }
        #endregion

        /// <summary>
        /// Excluded from serialization, so the helper is not stored with the mailbox data. It is
        /// made anew when a mailbox is deserialized.
        /// </summary>
        [NonSerialized]
        private CDynamicPropertiesImpl m_dynamicProps = new CDynamicPropertiesImpl();

        /// <summary>
        /// Binary deserialization creates the object without running its constructors or field
        /// initializers. Without this callback, m_dynamicProps would stay null and PropertyNames,
        /// GetPropertyValue and SetPropertyValue would throw NullReferenceException.
        /// </summary>
        [OnDeserialized]
        private void OnDeserialized(StreamingContext context)
        {
            m_dynamicProps = new CDynamicPropertiesImpl();
        }

    }
}
