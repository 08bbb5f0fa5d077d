/*
 * Gets Exchange connection settings for a user from the Autodiscover service. Discover sends one
 * user settings request for the user's mailbox address and fills the user, server and public
 * folders structures passed by reference. When the response names a public folders mailbox, it
 * sends a second request for that address through GetPublicFoldersConfigurationData. Missing
 * individual settings are logged and leave their fields unset; only an empty address or no
 * response makes Discover return false. The CAS version setting is turned into a product year by
 * GetExchangeVersion.
 */
using C2Common.LogFile;
using PRINELOR.Exchange;
using PRINELOR.Exchange.Autodiscover;
using PRINELOR.Exchange.LogFile;
using Microsoft.Exchange.WebServices.Autodiscover;
using Microsoft.Exchange.WebServices.Data;

namespace MAPIConfigurationSupport
{
    public class CAutodiscover
    {
        /// <summary>
        /// Holds the URL of the Autodiscover endpoint that answered the last Discover call that got
        /// a response. It is not updated when Discover returns false.
        /// </summary>
        public string AutodiscoverUrl { get; private set; }

        public bool Discover(ref SExchUserData userData, ref SExchServerData serverData, ref SPublicFoldersData publicFoldersData)
        {
            if (string.IsNullOrEmpty(userData.MailboxAddress))
            {
                CLogFile.Instance.LogError("Failed to run autodiscover. Email address must not be empty!");
                return false;
            }
            // The detected version is passed to the client and also decides which server setting
            // is read below.
            ExchangeVersion enmExchangeVersion = CAutodiscoverLocal.DetectServerVersion(userData.MailboxAddress);
            CAutodiscoverLocal autodiscoverClient = new CAutodiscoverLocal(enmExchangeVersion, null);
            GetUserSettingsResponse userSettingsResponse = autodiscoverClient.GetUserSettings(userData.MailboxAddress);
            if (userSettingsResponse == null)
            {
                CLogFile.Instance.LogError("No response received from Autodiscover.");
                return false;
            }


            string strServerValue = "";
            var usersetting = UserSettingName.InternalMailboxServer;
            // Before Exchange 2013 the server value comes from InternalRpcClientServer; from 2013
            // on it comes from InternalMailboxServer.
            if (enmExchangeVersion < ExchangeVersion.Exchange2013)
                usersetting = UserSettingName.InternalRpcClientServer;
            if (!userSettingsResponse.TryGetSettingValue(usersetting, out strServerValue))
                CLogFile.Instance.LogErrorMessage("Failed to get InternalRpcClientServer from autodiscover response");
            string strMailbox;

            string strMailboxGUID = string.Empty;
            // MailboxGuid is taken from InternalRpcClientServer whatever the version, so for
            // versions before 2013 it holds the same setting as the server value read above.
            if (!userSettingsResponse.TryGetSettingValue(UserSettingName.InternalRpcClientServer, out strMailboxGUID))
                CLogFile.Instance.LogErrorMessage("Failed to get InternalRpcClientServer from autodiscover response");

            userData.MailboxGuid = strMailboxGUID;
            AutodiscoverUrl = autodiscoverClient.AutodiscoverUrl;

            strMailbox = string.Empty;
            if (!userSettingsResponse.TryGetSettingValue(UserSettingName.InternalMailboxServerDN, out strMailbox))
                CLogFile.Instance.LogErrorMessage("Failed to get InternalMailboxServerDn from autodiscover response");

            string versionNumber = string.Empty;
            // A missing CasVersion leaves versionNumber null or empty, which GetExchangeVersion
            // maps to 2007.
            if (!userSettingsResponse.TryGetSettingValue(UserSettingName.CasVersion, out versionNumber))
                CLogFile.Instance.LogInfo("Received response from Autodiscover but CasVersion field not found. Interpret as Exchange Server 2007 version.");
            serverData = new SExchServerData(strServerValue, strMailbox, GetExchangeVersion(versionNumber));
            string publicFolderAutodiscoverMailbox = string.Empty;
            if (!userSettingsResponse.TryGetSettingValue(UserSettingName.PublicFolderInformation, out publicFolderAutodiscoverMailbox))
                CLogFile.Instance.LogInfo("PublicFolderInformation not set.");

            // An empty PublicFolderInformation gives a default struct. UserMailboxAddress and
            // UserDn are set on it in either case.
            publicFoldersData = GetPublicFoldersConfigurationData(publicFolderAutodiscoverMailbox);
            publicFoldersData.UserMailboxAddress = userData.MailboxAddress;

            if (!userSettingsResponse.TryGetSettingValue(UserSettingName.UserDN, out publicFoldersData.UserDn))
                CLogFile.Instance.LogErrorMessage($"Failed to get UserDn from autodiscover response for {publicFolderAutodiscoverMailbox}");
            return true;
        }

        /// <summary>
        /// Runs a separate Autodiscover request for the public folders mailbox address and writes
        /// its RPC settings straight into the struct's fields through out arguments. Returns a
        /// default struct for a blank address or when there is no response.
        /// </summary>
        private SPublicFoldersData GetPublicFoldersConfigurationData(string strPFMailboxAddress)
        {
            var data = new SPublicFoldersData();
            if (string.IsNullOrWhiteSpace(strPFMailboxAddress))
                return data;
            ExchangeVersion enmExchangeVersion = CAutodiscoverLocal.DetectServerVersion(strPFMailboxAddress);
            CAutodiscoverLocal autodiscoverClient = new CAutodiscoverLocal(enmExchangeVersion, null);
            GetUserSettingsResponse userSettingsResponse = autodiscoverClient.GetUserSettings(strPFMailboxAddress);
            if (userSettingsResponse == null)
            {
                CLogFile.Instance.LogInfo(string.Format("No response received from Autodiscover for {0}.", strPFMailboxAddress));
                return data;
            }

            if (!userSettingsResponse.TryGetSettingValue(UserSettingName.InternalMailboxServerDN, out data.InternalMailboxServerDn))
                CLogFile.Instance.LogErrorMessage(string.Format("Failed to get InternalMailboxServerDn from autodiscover response for {0}", strPFMailboxAddress));

            if (!userSettingsResponse.TryGetSettingValue(UserSettingName.InternalRpcClientServer, out data.InternalRpcClientServer))
                CLogFile.Instance.LogErrorMessage(string.Format("Failed to get InternalRpcClientServer from autodiscover response for {0}", strPFMailboxAddress));

            if (!userSettingsResponse.TryGetSettingValue(UserSettingName.InternalRpcHttpServer, out data.InternalRpcHttpServer))
                CLogFile.Instance.LogErrorMessage(string.Format("Failed to get InternalRpcHttpServer from autodiscover response for {0}", strPFMailboxAddress));

            string strInternalRpcHttpConnectivityRequiresSsl = "";
            // A missing SSL setting is treated as "Off", so RequiresSsl becomes true only for the
            // value "On", in any letter case.
            if (!userSettingsResponse.TryGetSettingValue(UserSettingName.InternalRpcHttpConnectivityRequiresSsl, out strInternalRpcHttpConnectivityRequiresSsl))
            {
                strInternalRpcHttpConnectivityRequiresSsl = "Off";
                CLogFile.Instance.LogErrorMessage(string.Format("Failed to get InternalRpcHttpConnectivityRequiresSsl from autodiscover response for {0}", strPFMailboxAddress));
            }
            data.InternalRpcHttpConnectivityRequiresSsl = strInternalRpcHttpConnectivityRequiresSsl.Equals("On", System.StringComparison.OrdinalIgnoreCase);
            data.PFMailboxAddress = strPFMailboxAddress;
            return data;
        }

        /// <summary>
        /// Maps a CAS version string to a product year, e.g. "15.2.x" gives 2019, "15.1.225" gives
        /// 2016, "15.0.x" gives 2013, "14.x" gives 2010. Unknown majors are returned as the raw
        /// major number, e.g. "16.0" gives 16.
        /// </summary>
        private int GetExchangeVersion(string strCasVersion)
        {
            if (string.IsNullOrEmpty(strCasVersion))
                return 2007;

            // The version must have at least "major.minor" with numeric parts, e.g. "15.1.225". A
            // string without a '.' or with non-numeric parts throws here, and the exception is not
            // caught in this method.
            int nMajor = int.Parse(strCasVersion.Split('.')[0]);
            int nMinor = int.Parse(strCasVersion.Split('.')[1]);

            // Checked before the switch because 2013, 2016 and 2019 share major 15.
            if (nMajor == 15 && nMinor == 1)
                return 2016;
            if (nMajor == 15 && nMinor == 2)
                return 2019;
            switch (nMajor)
            {
                case 14:
                    return 2010;
                case 15:
                    return 2013;
                default:
                    return nMajor;
            }
        }
    }
}
