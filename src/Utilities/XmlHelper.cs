using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using VALNEVIK.Huxley.Library.Services;

namespace VALNEVIK.Huxley.Library.Utilities
{
    /// <summary>
    /// The XML that the library service reads and writes.
    /// </summary>
    public static class XmlHelper
    {
        public static string SerializeTypeToXmlString<T>(T value)
        {
            var writer = new StringWriter(CultureInfo.InvariantCulture);
            new XmlSerializer(typeof(T)).Serialize(writer, value);
            return writer.ToString();
        }

        public static T DeserializeFromXmlString<T>(string xml)
        {
            return (T)new XmlSerializer(typeof(T)).Deserialize(new StringReader(xml));
        }

        /// <summary>
        /// Writes the library content: a Folder element for each item that ends with a directory separator,
        /// a CompanyFile element for each other, with its path relative to the library root.
        /// </summary>
        public static string ConvertLibraryItemsListToXml(IEnumerable<string> libraryItems)
        {
            return new XElement(
                "LibraryContent",
                libraryItems.Select(item => item.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)
                    ? new XElement("Folder", new XAttribute("Path", item.TrimEnd(Path.DirectorySeparatorChar)))
                    : new XElement("CompanyFile", new XAttribute("Path", item)))).ToString();
        }

        /// <summary>
        /// Reads the company file schema version mapping that lies beside the program.
        /// </summary>
        public static string GetSchemaMappingXml()
        {
            return File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, StringConstants.CompanyDBVersionMappingFileName));
        }

        /// <summary>
        /// Maps each company file schema version to the product versions that open it.
        /// </summary>
        public static IDictionary<Version, IList<Version>> GetCompanyFileDBCompatibleMapping(string xmlSchemaMapping)
        {
            return XElement.Parse(xmlSchemaMapping).Elements("SchemaVersion").ToDictionary(
                schema => new Version((string)schema.Attribute("Version")),
                schema => (IList<Version>)schema.Elements("ProductVersion").Select(product => new Version((string)product.Attribute("Version"))).ToList());
        }
    }
}
