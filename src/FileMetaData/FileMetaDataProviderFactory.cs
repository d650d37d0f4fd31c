namespace VALNEVIK.Huxley.Library.FileMetaData
{
    /// <summary>
    /// Opens company files for reading.
    /// </summary>
    public class FileMetaDataProviderFactory : IFileMetaDataProviderFactory
    {
        public IFileMetaDataProvider Create(string companyFilePath)
        {
            return new FileMetaDataProvider(companyFilePath);
        }
    }
}
