namespace VALNEVIK.Huxley.Library.Services.ServiceContracts
{
    using System.ServiceModel;

    /// <summary>
    /// Library access service interface
    /// </summary>
    [ServiceContract]
    public interface ILibraryAccessService
    {
        /// <summary>
        /// Creates the new company file.
        /// </summary>
        /// <param name="libraryRootAbsolutePath">The library root absolute path.</param>
        /// <param name="newCompanyFileSettings">The new company file settings.</param>
        /// <returns>Absolute Path of the created Company file</returns>
        [OperationContract(Name = "CreateNewCompanyFile(System.String, System.String)")]
        string CreateNewCompanyFile(string libraryRootAbsolutePath, string newCompanyFileSettings);

        /// <summary>
        /// This service method is used to get the data file GUID of the given sync file in the library.
        /// </summary>
        /// <param name="syncFolderAbsolutePath">Sync file absolute path in the library</param>
        /// <param name="fileName">Sync file name in the library</param>
        /// <returns>Data file GUID string</returns>
        [OperationContract(Name = "GetSyncFileDataFileGuid(System.String, System.String)")]
        string GetSyncFileDataFileGuid(string syncFolderAbsolutePath, string fileName);

        /// <summary>
        /// This service method is used to get the data file GUID of the given company file in the library.
        /// </summary>
        /// <param name="fileAbsolutePath">Data file absolute path in the library</param>
        /// <returns>Data file GUID string</returns>
        [OperationContract(Name = "GetDataFileGuid(System.String, System.String)")]
        string GetDataFileGuid(string fileAbsolutePath);

        /// <summary>
        /// This service method is used to upgrade the required company file.
        /// Upgrade need to be done upon migration of any company file.
        /// </summary>
        /// <param name="libraryRootAbsolutePath">Library root of the company file</param>
        /// <param name="companyFilePath">Absolute path of the file in the library which needs to be upgraded</param>
        /// <param name="userName">Company file username. Used in situations when the company file is encrypted and a username and password is needed</param>
        /// <param name="password">Company file password. Used in situations when the company file is encrypted and a username and password is needed</param>
        [OperationContract(Name = "UpgradeCompanyFile(System.String, System.String, System.String, System.String)")]
        void UpgradeCompanyFile(string libraryRootAbsolutePath, string companyFilePath, string userName, string password);
    }
}
