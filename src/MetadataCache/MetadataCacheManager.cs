/*
 * Keeps the shared MetadataCacheService up to date from a background thread. Start launches the
 * thread, which sleeps on an event until RequestFullLibraryScan sets it. Each scan walks the root
 * and every folder, reads each company file's metadata and swaps the whole result into the cache
 * at once. The first scan also starts a watcher on the library root whose events only request
 * another scan, so no scan runs until one is first requested. Stop ends the thread and then drops
 * the watcher.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using VALNEVIK.Huxley.Library.FileMetaData;
using VALNEVIK.Huxley.Library.MetadataCache.Model;
using VALNEVIK.Huxley.Library.Utilities.Interfaces;
using VALNEVIK.Huxley.VersionIndependent.Utilities.Logging;

namespace VALNEVIK.Huxley.Library.MetadataCache
{
    /// <summary>
    /// Scans the library on a worker thread whenever a scan is requested, and requests one whenever the
    /// library changes. A company file whose metadata can't be read is cached with its place alone.
    /// </summary>
    public class MetadataCacheManager : IMetadataCacheManager
    {
        private static readonly ILogger Logger = LogManager.GetCurrentClassLogger();
        private readonly ILibraryFileSystem _libraryFileSystem;
        private readonly IFileMetaDataService _fileMetaDataService;
        private readonly MetadataCacheService _metadataCacheService;
        /// <summary>
        /// An AutoResetEvent lets requests that arrive while a scan runs merge into one further
        /// scan instead of queuing one each.
        /// </summary>
        private readonly AutoResetEvent _scanRequested = new AutoResetEvent(false);
        /// <summary>
        /// The stop flag is written by the caller of Stop and read by the worker, hence volatile.
        /// </summary>
        private volatile bool _stopping;
        private Thread _worker;
        private FileSystemWatcher _libraryWatcher;

        public MetadataCacheManager(ILibraryFileSystem libraryFileSystem, IFileMetaDataService fileMetaDataService, MetadataCacheService metadataCacheService)
        {
            _libraryFileSystem = libraryFileSystem;
            _fileMetaDataService = fileMetaDataService;
            _metadataCacheService = metadataCacheService;
        }

        public void Start()
        {
            _stopping = false;
            // As a background thread, the worker won't keep the process alive if Stop is never
            // called.
            _worker = new Thread(ScanWhenRequested) { IsBackground = true, Name = "MetadataCache" };
            _worker.Start();
        }

        public void Stop()
        {
            _stopping = true;
            // Setting the event wakes the worker from WaitOne so that it sees _stopping and leaves
            // its loop.
            _scanRequested.Set();
            // Join waits for a scan that is under way to finish. The watcher is disposed only
            // after this, so the worker cannot be creating it at the same moment.
            _worker.Join();

            if (_libraryWatcher != null)
            {
                _libraryWatcher.Dispose();
                _libraryWatcher = null;
            }
        }

        public void RequestFullLibraryScan()
        {
            _scanRequested.Set();
        }

        private void ScanWhenRequested()
        {
            // WaitOne with no timeout returns true, so the loop ends only once _stopping is set.
            while (_scanRequested.WaitOne() && !_stopping)
            {
                try
                {
                    ScanLibrary();
                }
                catch (Exception ex)
                {
                    // Catching here keeps the worker alive for the next request; a scan that fails
                    // before Update leaves the cache as it was.
                    Logger.ErrorException("Caught Exception while scanning the library", ex);
                }
            }
        }

        private void ScanLibrary()
        {
            Logger.Debug("Entering - ScanLibrary()");

            try
            {
                var rootPath = _libraryFileSystem.RootPath;

                if (_libraryWatcher == null)
                {
                    _libraryWatcher = new FileSystemWatcher(rootPath) { IncludeSubdirectories = true };
                    // Watcher events arrive on other threads and only set the event, so a change
                    // made during a scan causes one more scan after it.
                    _libraryWatcher.Created += (sender, e) => RequestFullLibraryScan();
                    _libraryWatcher.Changed += (sender, e) => RequestFullLibraryScan();
                    _libraryWatcher.Deleted += (sender, e) => RequestFullLibraryScan();
                    _libraryWatcher.Renamed += (sender, e) => RequestFullLibraryScan();
                    _libraryWatcher.EnableRaisingEvents = true;
                }

                var folders = _libraryFileSystem.GetFolders().ToList();
                var companyFiles = new List<CompanyFile>();

                // Prepending the empty string makes the root a folder of its own, matching
                // CompanyFile's empty RelativeFilePath for files at the root.
                foreach (var folder in folders.Prepend(string.Empty))
                {
                    foreach (var fileName in _libraryFileSystem.GetCompanyFiles(folder))
                    {
                        // The lookup runs against the previous scan's snapshot, so a file that
                        // stays in the same folder under the same name keeps its ApiId. A moved or
                        // renamed file gets a new Guid.
                        var cached = _metadataCacheService.GetCompanyFileByPathAndName(folder, fileName);
                        var companyFile = new CompanyFile
                        {
                            ApiId = cached == null ? Guid.NewGuid() : cached.ApiId,
                            RelativeFilePath = folder,
                            FileName = fileName
                        };

                        try
                        {
                            ReadMetadata(companyFile, Path.Combine(rootPath, folder, fileName));
                        }
                        catch (Exception ex)
                        {
                            // A file whose metadata fails to read is still cached below with its
                            // id, folder and name, and the rest of its fields left at their
                            // defaults.
                            Logger.ErrorException("Caught Exception while reading the metadata of " + Path.Combine(folder, fileName), ex);
                        }

                        companyFiles.Add(companyFile);
                    }
                }

                // Update replaces both lists in one step, so files that are gone from disk drop
                // out of the cache here.
                _metadataCacheService.Update(folders, companyFiles);
            }
            finally
            {
                Logger.Debug("Leaving - ScanLibrary()");
            }
        }

        private void ReadMetadata(CompanyFile companyFile, string companyFilePath)
        {
            // Both reads finish before any field is set, so a failing read leaves the file
            // untouched. A conversion that throws further down can still leave the fields above it
            // set.
            var information = _fileMetaDataService.GetDataFileInformation(companyFilePath);
            var schemaVersion = _fileMetaDataService.GetFileDbSchemaVersion(companyFilePath);

            companyFile.CompanyName = Convert.ToString(information["CompanyName"]);
            companyFile.SerialNumber = Convert.ToString(information["SerialNumber"]);
            companyFile.ProductCode = Convert.ToInt32(information["ProductCode"]);
            companyFile.MajorVersion = Convert.ToInt32(information["MajorVersion"]);
            companyFile.MinorVersion = Convert.ToInt32(information["MinorVersion"]);
            companyFile.ComplianceRegion = Convert.ToInt32(information["ComplianceRegion"]);
            companyFile.IsEducation = Convert.ToBoolean(information["IsEducation"]);
            companyFile.SchemaVersionMajor = schemaVersion.Major;
            companyFile.SchemaVersionMinor = schemaVersion.Minor;
        }
    }
}
