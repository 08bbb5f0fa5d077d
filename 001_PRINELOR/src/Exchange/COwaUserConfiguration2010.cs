using Microsoft.Exchange.WebServices.Data;

namespace PRINELOR.Exchange
{
    /// <summary>
    /// Reads and writes the web mail settings XML held in one binary extended property of an item.
    /// </summary>
    public class COwaUserConfiguration2010
    {
        public COwaUserConfiguration2010(Item item, ExtendedProperty propXml)
        {
            m_item = item;
            m_propXml = propXml;
        }

        /// <summary>
        /// Decodes the property value captured at construction. It does not re-read the item;
        /// SetConfigXml sets that same property, so it returns the value last set.
        /// </summary>
        public string GetConfigXml()
        {
            byte[] valData = m_propXml.Value as byte[];
            string strXml = System.Text.Encoding.ASCII.GetString(valData);

            return strXml;
        }

        /// <summary>
        /// Writes the XML as ASCII, so non-ASCII characters are stored as '?'. Update then saves
        /// the item at once, with the server resolving conflicts automatically.
        /// </summary>
        public void SetConfigXml(string strXml)
        {
            System.Text.ASCIIEncoding  encoding = new System.Text.ASCIIEncoding();
            byte[] bytes = encoding.GetBytes(strXml);
            m_item.SetExtendedProperty(CPropDefs.OwaSettingsProperty, bytes);
            m_item.Update(ConflictResolutionMode.AutoResolve);
        }

        private Item m_item;
        private ExtendedProperty m_propXml;
    }


}
