/*
 * Maps a schema version to the product versions compatible with it, using a mapping XML held as a
 * string and parsed again by XmlHelper on each call.
 */
using System.Collections.Generic;
using System.Linq;
using VALNEVIK.Huxley.Library.Utilities;

namespace VALNEVIK.Huxley.Library.Services
{
    internal class SchemaMapper
    {
        private string _xmlSchemaMapping;

        internal SchemaMapper(string xmlSchemaMapping)
        {
            _xmlSchemaMapping = xmlSchemaMapping;
        }

        internal IEnumerable<System.Version> GetProductVersion(System.Version schemaVersion)
        {
            IList<System.Version> productVersion;

            IDictionary<System.Version, IList<System.Version>> schemaVersionMapping = XmlHelper.GetCompanyFileDBCompatibleMapping(_xmlSchemaMapping);

            // Keys match by System.Version equality, so 2.1 and 2.1.0 are different keys. An
            // unmatched version yields an empty sequence rather than null.
            if (schemaVersionMapping.TryGetValue(schemaVersion, out productVersion))
            {
                return productVersion;
            }

            return Enumerable.Empty<System.Version>();
        }
    }
}
