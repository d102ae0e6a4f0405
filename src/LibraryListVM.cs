/*
 * Downloads the library files the user has checked, one at a time, and installs each into its
 * package's library folder. The list is built by Update from the array collection that Initialize
 * or the caller supplies. DoDownload counts the files, then starts one asynchronous download per
 * file and waits on the shared _threads counter until the previous file has finished. Progress
 * events reset an inactivity timer and feed a once-per-second speed readout. Each completed
 * download is unzipped, checked against its MD5 and recorded in a "meta" alternate data stream.
 * Every failure path (timeout, network change, user cancel, error) follows one pattern: it cancels
 * the client, sets IsCancelling, zeroes _threads and sets the progress count to _total, which ends
 * DoDownload's wait loops.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Threading;

namespace NetAffxLibraryHandler {
    using System.Security.Cryptography;
    using AGATHA_Library;
    using AGATHA_Resources;
    using AlternateDataStreams;
    using System.Collections.ObjectModel;
    using System.Windows.Threading;
    using System.Security;

    /// <summary>
    /// The VM representing all of the arrays that need to be updated from NetAffx.
    /// </summary>
    public class LibraryListVM : BaseVM, IDisposable {

        #region Private Fields

        /// <summary>
        /// Ring buffer of the last ten one-second samples, in KB, that SpeedTimerUpdate averages
        /// for the displayed speed; it is not cleared between files.
        /// </summary>
        private readonly double[] _dataPoints = new double[10];

        /// <summary>
        /// Service to access the configuration.
        /// </summary>
        private readonly IConfigurationService _configurationService;

        /// <summary>
        /// Service to assist to display dialog messges.
        /// </summary>
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Service to assist to log messages.
        /// </summary>
        private readonly ILoggingService _loggingService;

        /// <summary>
        /// Service to assist to hanlde library files.
        /// </summary>
        private readonly ILibraryService _libraryService;

        /// <summary>
        /// Flag to indicate whether the "Check all" flag is flipped to false
        /// because the algorithm is cleaning house.
        /// </summary>
        private bool _preventCheckAllBehavior;

        /// <summary>
        /// The array (netaffx) CL to download.
        /// </summary>
        private NetAffxArrayCollection _libArrayData;

        /// <summary>
        /// Flag to indicate whether all array options are checked.
        /// </summary>
        private bool _allChecked;

        /// <summary>
        /// The array (netaffx) selection model.
        /// </summary>
        private ObservableCollection<NetAffxList> _netaffxList;

        /// <summary>
        /// Counter to track download progress.
        /// </summary>
        private long _progressDownloadCount;

        /// <summary>
        /// Total number of files to be downloaded.
        /// </summary>
        private long _total;

        /// <summary>
        /// Count of downloads currently in progress.
        /// </summary>
        private long _threads;

        /// <summary>
        /// Timer to track whether the download is not working .
        /// </summary>
        private DispatcherTimer _timer;

        /// <summary>
        /// Timer to update the download speed status.
        /// </summary>
        private DispatcherTimer _speedTimer;

        /// <summary>
        /// The web client to do the downloading.
        /// </summary>
        private WebDownload _client;

        /// <summary>
        /// File names of Thresholds_defaults files already counted or queued, so a file of that
        /// type shared by several packages is handled once per DoDownload run.
        /// </summary>
        private readonly HashSet<string> _alreadyDownloaded = new HashSet<string>();

        /// <summary>
        /// Backing field for ErrorMsg, which Update includes in its message when no array data is
        /// available.
        /// </summary>
        private string _error;

        #endregion

        /// <summary>
        /// Gets MaxTimerDuratio.
        /// </summary>
        public int MaxTimerDuration { get; private set; }

        #region Public Properties

        /// <summary>
        /// Determines whether the array test is selected to be checked or unchecked.
        /// </summary>
        public bool AllChecked {
            get {
                return this._allChecked;
            }
            set {
                this._allChecked = value;
                OnPropertyChanged("AllChecked");
                // Set by NetAffxListItemPropertyChanged so that clearing the header box because
                // one item was unchecked does not also uncheck every other item.
                if (!_preventCheckAllBehavior) {
                    this.HandleCheckAll(value);
                }
            }
        }

        /// <summary>
        /// Gets ArrayTypes.
        /// </summary>
        public NetAffxArrayCollection ArrayTypes => this._libArrayData;

        /// <summary>
        /// Gets or sets NetaffxList.
        /// </summary>
        public ObservableCollection<NetAffxList> NetaffxList {
            get {
                return this._netaffxList;
            }
            set {
                // The collection itself is replaced here without moving item PropertyChanged
                // subscriptions; Update only clears and refills it.
                this._netaffxList = value;
                this.OnPropertyChanged("NetaffxList");
            }
        }

        #endregion

        /// <summary>
        /// Byte count at the previous speed tick; the difference from _bytesReceived gives the
        /// bytes received during the last second.
        /// </summary>
        private long _bytesSinceLastChecked;
        /// <summary>
        /// Ever-increasing sample counter; taken modulo 10 it picks the _dataPoints slot to
        /// overwrite.
        /// </summary>
        private ulong _numCounts;
        private string _currentFileName;
        private long _totalBytes;
        private long _bytesReceived;
        /// <summary>
        /// Runs on every IsCancelling change but acts only when it turns true. Setting the progress
        /// count to _total and _threads to 0 releases DoDownload from its wait loops.
        /// </summary>
        private void OnCancelledChanged() {
            if (!_dialogService.IsCancelling) return;

            if (_client != null)
            {
                _client.CancelAsync();
            }

            Interlocked.Exchange(ref _threads, 0);
            Interlocked.Exchange(ref _progressDownloadCount, _total);
            _loggingService.LogMessage("User Cancelled NetAffx downloading...");
        }

        /// <summary>
        /// Initializes a new instance of the LibraryListVM class.
        /// </summary>
        public LibraryListVM(IConfigurationService configurationService, IDialogService dialogService, ILoggingService logService, ILibraryService libService) {
            // Seconds without progress before a download is treated as stalled; it drives both the
            // watchdog interval and the client timeout.
            MaxTimerDuration = configurationService.GetDownloadTimeout(NetAffxConstants.NetAffxDownloadTimeout);
            _dialogService = dialogService;
            _configurationService = configurationService;
            _loggingService = logService;
            _libraryService = libService;

            _dialogService.IsCancellingChanged += OnCancelledChanged;
            // This DispatcherTimer constructor overload starts the timer, so both timers are
            // stopped at once and only started when a download begins.
            _timer = new DispatcherTimer(TimeSpan.FromSeconds(MaxTimerDuration), DispatcherPriority.Background, CheckDownloadProgressUpdate, System.Windows.Application.Current.Dispatcher);
            _timer.Stop();
            _speedTimer = new DispatcherTimer(TimeSpan.FromSeconds(1), DispatcherPriority.Background, SpeedTimerUpdate, System.Windows.Application.Current.Dispatcher);
            _speedTimer.Stop();

            NetworkChange.NetworkAvailabilityChanged += NetworkDisconnectHandler;
            
            WebRequest.DefaultWebProxy = null; //prevent some proxies with settings lookup for crashing out.
            // Timeout is in milliseconds, so a MaxTimerDuration of 30 becomes 30000.
            _client = new WebDownload() { Timeout = MaxTimerDuration * 1000, Proxy = NetAffxClient.GetProxyInformation(_configurationService, _dialogService)};
            _client.DownloadProgressChanged += OnDownloadProgressChanged;
            _client.DownloadFileCompleted += DownloadFileCompleted;

            this.NetaffxList = new ObservableCollection<NetAffxList>();
        }

        #region Public Methods

        /// <summary>
        /// Method to handle check all behavior.
        /// </summary>
        /// <param name="allChecked">True to check all.</param>
        private void HandleCheckAll(bool allChecked) {
            foreach (NetAffxList array in this.NetaffxList) {
                // Items flagged IsForceDownload stay checked even when "check all" is cleared.
                array.Update = allChecked || array.IsForceDownload;
            }
        }

        /// <summary>
        /// Method to determine if any of the array items are checked for updating.
        /// </summary>
        /// <returns>True when any are checked, false if not.</returns>
        public bool AnyCheckedForUpdate() {
            return this.NetaffxList.Any(array => array.Update);
        }

        /// <summary>
        /// Method to dispose of all members objects properly.
        /// </summary>
        public void Dispose()
        {
            // Detaches handlers from the current items and from the long-lived network and dialog
            // services so they no longer hold a reference to this instance.
            UnsubscribeNetAffxListItemPropertyChanged();
            NetworkChange.NetworkAvailabilityChanged -= NetworkDisconnectHandler;
            _dialogService.IsCancellingChanged -= OnCancelledChanged;
            _timer.Stop();
            _speedTimer.Stop();
            if (_client == null) return;
            _client.Dispose();
            _client = null;
        }

        /// <summary>
        /// Method to download any/all checked for updating.
        /// </summary>
        public void DoDownload() {
            // With nothing checked, no counters are reset and no downloads start.
            if (!this.AnyCheckedForUpdate()) {
                return;
            }

            _progressDownloadCount = 0;
            _threads = 0;
            _total = 0;
            _alreadyDownloaded.Clear();
            // This first pass only counts files into _total for the "x of y" status.
            // Thresholds_defaults files are counted once per file name, using _alreadyDownloaded,
            // which is then cleared so the download loop can apply the same rule again.
            var myFiles = from array in NetaffxList
                where array.Update
                from file in array.ArrayData.Files
                where file.RequiresUpdate
                select file;

            foreach (NetAffxFile file in myFiles)
            {
                if (file.FileType.Equals("Thresholds_defaults", StringComparison.OrdinalIgnoreCase))
                {
                    if (_alreadyDownloaded.Contains(file.FileName))
                    {
                        continue;
                    }

                    _alreadyDownloaded.Add(file.FileName);
                }
                ++_total;
            }
            _alreadyDownloaded.Clear();

            /// Initial current slide value at 1.
            _progressDownloadCount = 1;

            // where does the temp file reside.
            string tempdir = _configurationService.TempDirectory;

            /// Go through all NetAffx Libraries
            foreach (NetAffxList list in this.NetaffxList) {

                // If the file has the check box checked start downloading the package at its url
                if (!list.Update) continue;
                // Creates a per-package folder under the system temp path; the archives themselves
                // are saved to the configured TempDirectory.
                Directory.CreateDirectory(Path.Combine(Path.GetTempPath(),  list.PackageName));
                /// Go through all the files of that net
                foreach(NetAffxFile file in from c in list.ArrayData.Files where c.RequiresUpdate select c) {
                    try {

                        // Don't update if the user has cancelled
                        if (_dialogService.IsCancelling)
                        {
                            return;
                        }

                        // Only one download runs at a time. _threads is 1 while a file is in
                        // flight and returns to 0 when DecompressFile finishes or a failure path
                        // resets it.
                        while (Interlocked.Read(ref _threads) == 1 && !_dialogService.IsCancelling)
                        {
                            System.Threading.Thread.Sleep(100);
                        }

                        // Don't do anything if we reached the total number of files 
                        // while in the while loop above.
                        if (Interlocked.Read(ref _progressDownloadCount) >= _total
                            && _dialogService.IsCancelling)
                        {
                            return;
                        }

                        // Same rule as in the counting pass, so the number of downloads started
                        // matches _total.
                        if (file.FileType.Equals("Thresholds_defaults", StringComparison.OrdinalIgnoreCase))
                        {
                            if (_alreadyDownloaded.Contains(file.FileName))
                            {
                                continue;
                            }

                            _alreadyDownloaded.Add(file.FileName);
                        }

                        // The DownloadInfo travels as the async user state and comes back in
                        // DownloadFileCompleted, which needs the package, type, name and checksum
                        // to install the file.
                        var entry = new DownloadInfo
                        {
                            SourceFile = Path.Combine(tempdir, Path.GetFileName(file.UrlPath)),
                            PackageName = list.PackageName,
                            FileType = file.FileType,
                            FileName = file.FileName,
                            Checksum = file.FileChecksum,
                        };

                        // Marks the download as in flight before it starts, so the wait at the top
                        // of the next iteration blocks until this file completes.
                        Interlocked.Increment(ref _threads);
                        try {
                            // Resets the per-file speed and size figures that SpeedTimerUpdate
                            // reads, then arms the inactivity watchdog and the speed timer.
                            _currentFileName = entry.FileName;
                            _bytesSinceLastChecked = 0;
                            _totalBytes = file.CompressedSize;
                            _bytesReceived = 0;
                            _timer.Start();
                            _speedTimer.Start();
                            _client.DownloadFileAsync(new Uri(file.UrlPath), entry.SourceFile, entry);
                        } catch (Exception ex) {
                            // A failure to start a download aborts the whole batch the same way a
                            // user cancel does.
                            _speedTimer.Stop();
                            _timer.Stop();
                            if (_client != null)
                            {
                                _client.CancelAsync();
                            }

                            Interlocked.Exchange(ref _threads, 0);
                            Interlocked.Exchange(ref _progressDownloadCount, _total);

                            _dialogService.IsCancelling = true;
                            _loggingService.LogException(ex);
                        }
                    } catch (Exception ex) {
                        _speedTimer.Stop();
                        _timer.Stop();
                        if (_client != null)
                        {
                            _client.CancelAsync();
                        }

                        Interlocked.Exchange(ref _threads, 0);
                        Interlocked.Exchange(ref _progressDownloadCount, _total);

                        _dialogService.IsCancelling = true;
                        _loggingService.LogException(ex);
                    }
                }
            }

            // Keeps DoDownload from returning until the last started file has been installed or
            // the batch was cancelled.
            while (Interlocked.Read(ref _threads) == 1 && !_dialogService.IsCancelling) {
                System.Threading.Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Any change in network availability cancels the batch, even when the network comes back.
        /// </summary>
        private void NetworkDisconnectHandler(object sender, NetworkAvailabilityEventArgs e) {
            if (_client != null)
            {
                _client.CancelAsync();
            }

            _dialogService.IsCancelling = true;
            Interlocked.Exchange(ref _progressDownloadCount, _total);
            Interlocked.Exchange(ref _threads, 0);
            _loggingService.LogMessage(e.IsAvailable 
                ? "Connection back up" : "Lost connection during netaffx download...");
        }

        /// <summary>
        /// Runs once a second. Example: 2,097,152 bytes received since the last tick gives 2048 KB.
        /// As the first sample with nine zero slots, that averages to 204.80, shown as "2.00 MB of
        /// ... at 204.80 kb/s".
        /// </summary>
        private void SpeedTimerUpdate(object sender, EventArgs e) {
            var bytes = Interlocked.Read(ref _bytesReceived);
            var diffkb = (bytes - _bytesSinceLastChecked) / 1024.0;
            _bytesSinceLastChecked = bytes;
            _dataPoints[_numCounts++ % 10] = diffkb;
            string average = string.Format("{0} MB of {1} MB at {2} kb/s",
                ConvertBytesToMegabytes(bytes),
                ConvertBytesToMegabytes(_totalBytes),
                _dataPoints.Average().ToString("f2"));
            PrintStatus(_dialogService, string.Format("Downloaded {0}\n'{1}'", average,_currentFileName), Interlocked.Read(ref _progressDownloadCount), _total);

        }

        /// <summary>
        /// Fires only when MaxTimerDuration seconds pass without a progress event, because
        /// OnDownloadProgressChanged restarts _timer on every event. It aborts the whole batch and
        /// tells the user.
        /// </summary>
        private void CheckDownloadProgressUpdate(object sender, EventArgs e) {
            _timer.Stop();
            _speedTimer.Stop();
            if (_client != null) {
                _client.CancelAsync();
            }
            _dialogService.IsCancelling = true;

            Interlocked.Exchange(ref _progressDownloadCount, _total);
            Interlocked.Exchange(ref _threads, 0);

            var errorMessage = string.Format("No data has been received in the last {0} seconds, therefore your connection has timed out. Click OK, then try again.\n\nIf this issue persists, contact your IT department to check for system connectivity issues or ", MaxTimerDuration) +
                               "contact Zensaro Customer Service for an alternative way to obtain Library File updates.";
            _loggingService.LogMessage(errorMessage);
            _dialogService.ShowMessage(errorMessage);
        }

        private void OnDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) {
            // Progress arriving after a cancel shuts the download down instead of updating the
            // display.
            if (_dialogService.IsCancelling) {
                _timer.Stop();
                _speedTimer.Stop();
                if (_client != null) {
                    _client.CancelAsync();
                }

                Interlocked.Exchange(ref _progressDownloadCount, _total);
                Interlocked.Exchange(ref _threads, 0);
                _dialogService.Message = "Cancelling any current downloading and installing that is currently in progress...";
                return;
            }

            // Stopping and starting again restarts the watchdog's full interval from this event.
            _timer.Stop();
            Interlocked.Exchange(ref _bytesReceived, e.BytesReceived);
            // The percentage 0–100 becomes the 0.0–1.0 fraction the dialog expects, for example 45
            // becomes 0.45.
            _dialogService.Progress = e.ProgressPercentage / 100.0;
            _timer.Start();
        }

        /// <summary>
        /// The conversion method for converting bytes to megabytes.
        /// </summary>
        /// <param name="bytes">The number of bytes to convert.</param>
        /// <returns>The formatted number of megabytes.</returns>
        private static string ConvertBytesToMegabytes(long bytes) {
            // Divides by 1024 twice and keeps two decimals, so 1,572,864 bytes gives "1.50".
            return
                Math.Round(((bytes / 1024f) / 1024f), 2).ToString("f2");
        }

        /// <summary>
        /// Event to listen for download completions.
        /// </summary>
        /// <param name="sender">The object sending the event.</param>
        /// <param name="e">The event arguments from sending the event.</param>
        private void DownloadFileCompleted(object sender, AsyncCompletedEventArgs e) {
            // Both timers stop before anything else, so a slow install cannot trigger the
            // inactivity timeout.
            _timer.Stop();
            _speedTimer.Stop();
            _totalBytes = 0;
            _bytesSinceLastChecked = 0;
            // The DownloadInfo passed to DownloadFileAsync comes back here as the user state.
            var entry = e.UserState as DownloadInfo;
            var current = Interlocked.Read(ref _progressDownloadCount);
            // A download error cancels the remaining batch and shows the error text.
            if (e.Error != null) {
                Interlocked.Exchange(ref _threads, 0);
                Interlocked.Exchange(ref _progressDownloadCount, _total);
                _dialogService.IsCancelling = true;
                _loggingService.LogException(e.Error);
                _dialogService.ShowMessage(e.Error.Message, null, DialogButtons.OK, true);
                PrintStatus(_dialogService, _dialogService.IsCancelling ? "Cancelling Update..." : string.Format("Installed file '{0}'", entry.FileName), current, _total);
            }
            //cancel...
            else if (_dialogService.IsCancelling) {
                PrintStatus(_dialogService, _dialogService.IsCancelling ? "Cancelling Update..." : string.Format("Installed file '{0}'", entry.FileName), current, _total);
            }
            else {
                // _threads is not decremented on this path here; DecompressFile does that when it
                // finishes.
                DecompressFile(entry);
            }
        }

        private static void PrintStatus(IDialogService srv, string msg, long current, long total) {
            srv.Message = string.Format("{0}\n({1} of {2})", msg, current, total);
        }

        /// <summary>
        /// Resolves the path of an archive entry inside the target directory.
        /// </summary>
        private static string GetEntryPath(string targetDirectory, string entryName) {
            // An empty target resolves to the current directory. The trailing separator stops a
            // sibling such as "Pkg2" from passing the prefix check for "Pkg".
            var baseDir = Path.GetFullPath(string.IsNullOrEmpty(targetDirectory) ? "." : targetDirectory);
            if (!baseDir.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal)) {
                baseDir += Path.DirectorySeparatorChar;
            }

            var path = Path.GetFullPath(Path.Combine(baseDir, entryName));
            // Rejects entries that resolve outside the target. For example, "..\x.dll" under
            // "C:\Lib\Pkg\" resolves to "C:\Lib\x.dll" and throws.
            if (!path.StartsWith(baseDir, StringComparison.OrdinalIgnoreCase)) {
                throw new InvalidDataException(string.Format("Archive entry '{0}' is outside of the target directory.", entryName));
            }

            return path;
        }

        /// <summary>
        /// Method to decompress the temporarily downloaded file after it has been completed
        /// downloading.
        /// </summary>
        /// <param name="fileInfo">Pass in to the method so</param>
        private void DecompressFile(DownloadInfo fileInfo) {

            var current = Interlocked.Read(ref _progressDownloadCount);
            PrintStatus(_dialogService, string.Format("Installing: '{0}'", fileInfo.FileName), current, _total);
            try {

                string targetDirectory = string.Empty;
                // Threshold defaults go to the configured thresholds folder. Other files go to the
                // package's known library path, or to LibraryPath\PackageName, which is created if
                // needed.
                if (fileInfo.FileType.Equals("Thresholds_defaults", StringComparison.OrdinalIgnoreCase))
                {
                    targetDirectory = _configurationService.GetDefaultThresholdConfigsDir();
                }
                else
                {
                    targetDirectory = _libraryService.GetPathByPackage(fileInfo.PackageName);
                    if (string.IsNullOrEmpty(targetDirectory))
                    {
                        targetDirectory = Path.Combine(_configurationService.LibraryPath, fileInfo.PackageName);
                    }

                    if (!Directory.Exists(targetDirectory))
                    {
                        Directory.CreateDirectory(targetDirectory);
                    }
                }

                // Each entry is extracted over any existing file and hashed after writing. Its
                // hash is compared with the download's single checksum.
                using (ZipArchive archive = ZipFile.OpenRead(fileInfo.SourceFile)) {
                    using (MD5 md5 = MD5.Create())
                    foreach (ZipArchiveEntry entry in archive.Entries) {
                        var path = GetEntryPath(targetDirectory, entry.FullName);
                        entry.ExtractToFile(path, true);
                        DateTime dt;
                        using (var stream = new FileStream(path, FileMode.Open, FileAccess.Read)) {
                            var md5string = ArrayTypeInteragator.GetMd5Hash(md5.ComputeHash(stream));
                            // Empties the "meta" stream first, so an entry whose hash does not
                            // match keeps no stale timestamp or checksum.
                            ADSFile.Write("", path, "meta");
                            if (!md5string.Equals(fileInfo.Checksum, StringComparison.OrdinalIgnoreCase)) {
                                continue;
                            }

                            // When the hash matches, the stream records "lastWriteTime,checksum".
                            // The same timestamp is then set back on the file below, so the
                            // recorded value and the file's time agree.
                            dt = File.GetLastWriteTimeUtc(path);
                            ADSFile.Write(string.Format("{0},{1}", dt, fileInfo.Checksum), path, "meta");
                        }

                        File.SetLastWriteTimeUtc(path, dt);
                    }
                }

                // The temp archive is deleted and the progress count advanced only after every
                // entry was installed. Any exception, including a path outside the target, cancels
                // the batch.
                File.Delete(fileInfo.SourceFile);
                Interlocked.Increment(ref _progressDownloadCount);
            }
            catch (Exception ex) {
                if (_client != null) {
                    _client.CancelAsync();
                }
                _dialogService.IsCancelling = true;
                Interlocked.Exchange(ref _threads, 0);
                Interlocked.Exchange(ref _progressDownloadCount, _total);
                _loggingService.LogException(ex);
                _dialogService.ShowMessage("An error occurred while downloading library files. Please try again. If the error persists, please call support.");
                _loggingService.LogException(ex);
            }

            // Releases the single-download gate so DoDownload can start the next file.
            Interlocked.Decrement(ref _threads);
        }

        #endregion

        #region ConnectionProperties

        /// <summary>
        /// Gets or sets ErrorMsg.
        /// </summary>
        public string ErrorMsg {
            get { return _error; }
            set {
                _error = value;
                OnPropertyChanged("ErrorMsg");
            }
        }

        /// <summary>
        /// Gets or sets User.
        /// </summary>
        public string User { get; set; }

        /// <summary>
        /// Gets or sets Password.
        /// </summary>
        public SecureString Password { get; set; }

        #endregion

        /// <summary>
        /// Initializes NetAFFX data.
        /// </summary>
        public void Initialize() {
            // Fetches the array collection using the entered credentials; Update then displays it.
            _libArrayData = NetAffxClient.ApplicationConnectionArrays(_configurationService, User, Password);
        }

        /// <summary>
        /// Method to updates the arrays meta data.
        /// </summary>
        /// <param name="ac">The updated netaffx data to display.</param>
        public void Update(NetAffxArrayCollection ac = null) {
            // Old items are unsubscribed before the list is cleared so that removed items no
            // longer call back into this instance.
            UnsubscribeNetAffxListItemPropertyChanged();
            ResourcesUtils.ClearObservableCollection(this.NetaffxList);
            string message;
            // With no argument, the data from Initialize or the last call is shown again.
            if (ac != null) {
                _libArrayData = ac;
            }

            // A null collection, for example when Initialize did not obtain data, leaves the list
            // empty and shows ErrorMsg.
            if (_libArrayData == null) {
                message = string.Format("An error occurred while formatting results:\n{0}", ErrorMsg);
                _dialogService.ShowMessage(message);
                return;
            }
            
            _libArrayData.Sort();
            foreach (NetAffxArray item in this._libArrayData) {
                NetAffxList newList = new NetAffxList {
                    ArrayData = item,
                    ArrayName = item.ArrayName,
                    PackageName = item.PackageName,
                    Name = item.DisplayName,
                    Update = item.Update,
                    Comments = item.Comment,
                    IsLocal = item.IsLocal,
                    IsCatelog = item.IsCatelog,
                    IsForceDownload = item.ForceCheck,
                    UpdatableFiles = string.Join("\n", item.UpdatableFiles)
                };
                
                // Lets an unchecked item clear the "check all" box;
                // UnsubscribeNetAffxListItemPropertyChanged removes this handler again.
                newList.PropertyChanged += NetAffxListItemPropertyChanged;
                NetaffxList.Add(newList);
            }
        }

        private void UnsubscribeNetAffxListItemPropertyChanged()
        {
            foreach (var netAffxList in NetaffxList)
            {
                netAffxList.PropertyChanged -= NetAffxListItemPropertyChanged;
            }
        }

        private void NetAffxListItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var netAffxListItem = sender as NetAffxList;
            // Only unchecking an item while "check all" is set matters. The guard flag makes the
            // AllChecked setter skip HandleCheckAll, so the other items keep their state.
            if (e.PropertyName == "Update" && AllChecked && netAffxListItem != null && !netAffxListItem.Update)
            {
                _preventCheckAllBehavior = true;
                AllChecked = false;
                _preventCheckAllBehavior = false;
            }
        }
    }
}
