namespace VALNEVIK.Huxley.Library.Services
{
    /// <summary>
    /// String constants
    /// </summary>
    public static class StringConstants
    {
        /// <summary>
        /// Client version XML header name
        /// </summary>
        public const string ClientVersionXmlHeaderName = "ClientVersion";

        /// <summary>
        /// Application license xml header name
        /// </summary>
        public const string ApplicationLicenceXmlHeaderName = "ApplicationLicenceXml";

        /// <summary>
        /// The endpoint URI format.
        /// </summary>
        internal const string EndpointUriFormat = "{0}/{1}";

        /// <summary>
        /// The snapshot indicator.
        /// </summary>
        internal const string SnapshotIndicator = "-snapshot";

        /// <summary>
        /// The enable compression
        /// </summary>
        internal const string EnableCompression = "EnableCompression";

        /// <summary>
        /// The ILibraryAccess Nmaed Pipe URL
        /// </summary>
        internal const string LibraryAccessNamePipeUri = "net.pipe://localhost/HuxleyServer-{0}";
        
        /// <summary>
        /// The ILibraryAccess named pipe name
        /// </summary>
        internal const string LibraryAccessNamedPipeName = "HuxleyLibraryAccessPipe";

        /// <summary>
        /// The compay DB version mapping file name
        /// </summary>
        internal const string CompanyDBVersionMappingFileName = "CompanyDbVersionMapping.xml";

        /// <summary>
        /// The extension of the library's company files
        /// </summary>
        internal const string CompanyFileExtension = ".hcf";
    }
}
