// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data): folders, items, views and
// extended properties, as this project calls them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum WellKnownFolderName { Root }
    public enum MapiPropertyType { Binary, String }
    public enum BasePropertySet { IdOnly }
    public enum ItemTraversal { Shallow, Associated }
    public enum FolderTraversal { Shallow }
    public enum ConflictResolutionMode { AutoResolve }

    public class FolderId
    {
        public FolderId(string strUniqueId) { UniqueId = strUniqueId; }
        public string UniqueId { get; private set; }
    }

    public class ItemId
    {
        public ItemId(string strUniqueId) { UniqueId = strUniqueId; }
        public string UniqueId { get; private set; }
    }

    public abstract class PropertyDefinitionBase
    {
    }

    public class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType)
        {
            Tag = tag;
            MapiType = mapiType;
        }

        public int? Tag { get; private set; }
        public MapiPropertyType MapiType { get; private set; }

        internal XElement ToXml(object value = null)
        {
            XElement xml = new XElement("Property", new XAttribute("Tag", Tag), new XAttribute("Type", MapiType));
            if (value != null)
            {
                xml.Value = MapiType == MapiPropertyType.Binary ? Convert.ToBase64String((byte[])value) : value.ToString();
            }
            return xml;
        }
    }

    public class ExtendedProperty
    {
        internal ExtendedProperty(ExtendedPropertyDefinition definition, object value)
        {
            PropertyDefinition = definition;
            Value = value;
        }

        public ExtendedPropertyDefinition PropertyDefinition { get; private set; }
        public object Value { get; internal set; }
    }

    public class ExtendedPropertyCollection : IEnumerable<ExtendedProperty>
    {
        internal readonly List<ExtendedProperty> m_properties = new List<ExtendedProperty>();

        public IEnumerator<ExtendedProperty> GetEnumerator() { return m_properties.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class PropertySet : IEnumerable<PropertyDefinitionBase>
    {
        private readonly List<PropertyDefinitionBase> m_properties = new List<PropertyDefinitionBase>();

        public PropertySet(BasePropertySet basePropertySet)
        {
        }

        public void Add(PropertyDefinitionBase property) { m_properties.Add(property); }

        public IEnumerator<PropertyDefinitionBase> GetEnumerator() { return m_properties.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        internal IEnumerable<XElement> ToXml()
        {
            return m_properties.OfType<ExtendedPropertyDefinition>().Select(p => p.ToXml());
        }
    }

    public abstract class SearchFilter
    {
        internal abstract XElement ToXml();

        public class IsEqualTo : SearchFilter
        {
            private readonly ExtendedPropertyDefinition m_property;
            private readonly object m_value;

            public IsEqualTo(PropertyDefinitionBase property, object value)
            {
                m_property = (ExtendedPropertyDefinition)property;
                m_value = value;
            }

            internal override XElement ToXml()
            {
                XElement xml = m_property.ToXml(m_value);
                xml.Name = "IsEqualTo";
                return xml;
            }
        }
    }

    public class FolderView
    {
        public FolderView(int pageSize, int offset)
        {
            PageSize = pageSize;
            Offset = offset;
        }

        public int PageSize { get; set; }
        public int Offset { get; set; }
        public FolderTraversal Traversal { get; set; }
    }

    public class ItemView
    {
        public ItemView(int pageSize) { PageSize = pageSize; }

        public int PageSize { get; set; }
        public PropertySet PropertySet { get; set; }
        public ItemTraversal Traversal { get; set; }
    }

    public class FindFoldersResults
    {
        internal FindFoldersResults() { Folders = new Collection<Folder>(); }

        public Collection<Folder> Folders { get; private set; }
        public bool MoreAvailable { get; internal set; }
        public int? NextPageOffset { get; internal set; }
    }

    public class FindItemsResults<TItem> : IEnumerable<TItem>
    {
        internal FindItemsResults() { Items = new Collection<TItem>(); }

        public Collection<TItem> Items { get; private set; }
        public IEnumerator<TItem> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class Folder
    {
        private readonly ExchangeService m_service;

        private Folder(ExchangeService service, XElement xml)
        {
            m_service = service;
            Id = new FolderId((string)xml.Attribute("Id"));
            DisplayName = (string)xml.Attribute("DisplayName");
            string strParent = (string)xml.Attribute("ParentFolderId");
            ParentFolderId = strParent == null ? null : new FolderId(strParent);
        }

        public FolderId Id { get; private set; }
        public string DisplayName { get; private set; }
        public FolderId ParentFolderId { get; private set; }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            return new Folder(service, service.Send(new XElement("GetFolder", new XAttribute("WellKnown", name))));
        }

        public static Folder Bind(ExchangeService service, FolderId id)
        {
            return new Folder(service, service.Send(new XElement("GetFolder", new XAttribute("FolderId", id.UniqueId))));
        }

        public FindFoldersResults FindFolders(FolderView view)
        {
            XElement answer = m_service.Send(new XElement("FindFolders", new XAttribute("FolderId", Id.UniqueId),
                new XAttribute("Offset", view.Offset), new XAttribute("MaxEntries", view.PageSize)));
            FindFoldersResults results = new FindFoldersResults();
            foreach (XElement folder in answer.Elements("Folder"))
            {
                results.Folders.Add(new Folder(m_service, folder));
            }
            results.MoreAvailable = (bool)answer.Attribute("MoreAvailable");
            results.NextPageOffset = (int?)answer.Attribute("NextPageOffset");
            return results;
        }

        public FindItemsResults<Item> FindItems(SearchFilter filter, ItemView view)
        {
            XElement request = new XElement("FindItems", new XAttribute("FolderId", Id.UniqueId),
                new XAttribute("Traversal", view.Traversal), new XAttribute("MaxEntries", view.PageSize));
            if (filter != null)
            {
                request.Add(filter.ToXml());
            }
            if (view.PropertySet != null)
            {
                request.Add(view.PropertySet.ToXml());
            }
            FindItemsResults<Item> results = new FindItemsResults<Item>();
            foreach (XElement item in m_service.Send(request).Elements("Item"))
            {
                results.Items.Add(new Item(m_service, item));
            }
            return results;
        }
    }

    public class Item
    {
        private readonly ExchangeService m_service;
        private readonly List<ExtendedProperty> m_changes = new List<ExtendedProperty>();

        internal Item(ExchangeService service, XElement xml)
        {
            m_service = service;
            Id = new ItemId((string)xml.Attribute("Id"));
            ExtendedProperties = new ExtendedPropertyCollection();
            foreach (XElement property in xml.Elements("Property"))
            {
                MapiPropertyType type = (MapiPropertyType)Enum.Parse(typeof(MapiPropertyType), (string)property.Attribute("Type"));
                object value = type == MapiPropertyType.Binary ? (object)Convert.FromBase64String(property.Value) : property.Value;
                ExtendedProperties.m_properties.Add(new ExtendedProperty(new ExtendedPropertyDefinition((int)property.Attribute("Tag"), type), value));
            }
        }

        public ItemId Id { get; private set; }
        public ExtendedPropertyCollection ExtendedProperties { get; private set; }

        public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            XElement request = new XElement("GetItem", new XAttribute("ItemId", id.UniqueId), propertySet.ToXml());
            return new Item(service, service.Send(request));
        }

        public void SetExtendedProperty(ExtendedPropertyDefinition definition, object value)
        {
            ExtendedProperty property = ExtendedProperties.FirstOrDefault(p => p.PropertyDefinition.Tag == definition.Tag);
            if (property == null)
            {
                property = new ExtendedProperty(definition, value);
                ExtendedProperties.m_properties.Add(property);
            }
            property.Value = value;
            m_changes.Add(new ExtendedProperty(definition, value));
        }

        public void Update(ConflictResolutionMode conflictResolutionMode)
        {
            XElement request = new XElement("UpdateItem", new XAttribute("ItemId", Id.UniqueId),
                m_changes.Select(p => p.PropertyDefinition.ToXml(p.Value)));
            m_service.Send(request);
            m_changes.Clear();
        }
    }
}
