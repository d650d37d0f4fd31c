namespace VALNEVIK.Huxley.Library.FileMetaData
{
    /// <summary>
    /// Opens company files for reading.
    /// </summary>
    public interface IFileMetaDataProviderFactory
    {
        IFileMetaDataProvider Create(string companyFilePath);
    }
}
