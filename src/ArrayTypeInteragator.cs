/*
 * Decides which library arrays need updating by checking each expected file on local disk. It
 * first tries a quick match against a timestamp and checksum stored in the file's "meta" alternate
 * data stream, and falls back to hashing the whole file with MD5. CheckArrays walks the Arrays
 * collection and changes flags, comments and update lists on those shared objects. Progress is
 * raised through ProgressUpdated as a fraction of _count, a value that both CheckArrays and
 * GetLocalArrayTypeCount set. Apt1ToApt2Conversion is a separate static step that runs an external
 * converter over older parameter files that lack an apt2 counterpart.
 */
#region

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using AGATHA_Library;
using AlternateDataStreams;

#endregion

namespace NetAffxLibraryHandler
{
    public class ArrayTypeInteragator
    {
        /// <summary>
        /// Denominator for progress fractions. CheckArrays and GetLocalArrayTypeCount both
        /// overwrite it, so whichever ran last sets the scale.
        /// </summary>
        private int _count;
        private readonly ILibraryService _libraryService;
        private readonly ILoggingService _loggingService;
        private readonly IConfigurationService _configurationService;

        #region Constructors

        public ArrayTypeInteragator(IConfigurationService configService, ILibraryService libService, ILoggingService logService)
        {
            _libraryService = libService;
            _loggingService = logService;
            _configurationService = configService;
        }
        #endregion

        #region Public properties

        /// <summary>
        /// Must be assigned before CheckArrays runs. The check changes these items in place and may
        /// remove entries from the collection.
        /// </summary>
        public NetAffxArrayCollection Arrays { get; set; }
        public string ErrorMsg { get; set; }
        /// <summary>
        /// When false, CheckArrays removes arrays that end up with no comment, or that are neither
        /// local nor flagged for update.
        /// </summary>
        public bool ShowAllArrays { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// The vm argument is returned exactly as passed in; the results live on the Arrays items
        /// and in ErrorMsg.
        /// </summary>
        public LibraryListVM CheckArrays(LibraryListVM vm = null)
        {
            try
            {
                ErrorMsg = null;
                var inc = 0;

                _count = _libraryService.GetArrayTypes().Count();

                // The library count above is replaced here, so progress is scaled by the number of
                // arrays being checked; for example, 3 of 12 arrays done reports 0.25.
                _count = Arrays.Count;

                // Local array types grouped by name are used further down to find entries
                // registered under the same array name but a different package.
                var localArrayTypesByName = _libraryService.GetArrayTypes().GroupBy(a => a.ArrayTypeName);

                //check if affy library arrays are present
                foreach (var array in Arrays)
                {
                    // A case-sensitive exact name match selects this branch. It checks files
                    // against the default threshold config directory instead of a package path,
                    // and it reports no progress.
                    if (array.ArrayName.Equals("Analysis Thresholds"))
                    {
                        //Only check local files and AGATHA-library files on this machine
                        var path = _configurationService.GetDefaultThresholdConfigsDir(); 
                        array.UpdatableFiles.Clear();
                        array.Comment = null;
                        array.ForceCheck = false; //set to true if only the master config file need update
                        
                        foreach (var file in array.Files)
                        {
                            file.RequiresUpdate = false;
                            var fname = Path.Combine(path, file.FileName);
                            if (!File.Exists(fname))
                            {
                                file.RequiresUpdate = true;
                                array.ForceCheck = true;
                                file.Comment = "Update Available";    
                                array.Comment = "Update Available";
                                array.Update = true;
                                array.IsLocal = true;
                                _loggingService.LogMessage($"{array.DisplayName}:{file.FileName} - file missing");
                                // Missing files are recorded here as the full combined path, not
                                // just the file name.
                                array.UpdatableFiles.Add(fname);
                            }
                            else
                            {

                                array.IsLocal = true; //True -- files exist locally.

                                using (var md5 = MD5.Create())
                                {
                                    var desc = string.Empty;
                                    ADSFile.Read(fname, "meta", out desc);
                                    //Attempt a quick ADS meta check first.
                                    // the description is "timestamp,md5sum"              

                                    if (!string.IsNullOrEmpty(desc))
                                    {
                                        var tmp = desc.Split(',');

                                        // The cached timestamp must equal the current UTC write
                                        // time in the default ToString format, so any later write
                                        // to the file forces the full hash. The checksum part is
                                        // compared case-sensitively, unlike the hash check below.
                                        var wtime = File.GetLastWriteTimeUtc(fname).ToString();
                                        if (tmp.Length == 2 &&
                                            tmp[0].Equals(wtime, StringComparison.OrdinalIgnoreCase) &&
                                            tmp[1].Equals(file.FileChecksum))
                                        {
                                            // Everything OK.
                                            continue;
                                        }
                                    }

                                    // run a MD5 check
                                    using (var stream = new FileStream(fname, FileMode.Open, FileAccess.Read))
                                    {
                                        // Hashes the whole file and compares the lowercase hex
                                        // digest with the expected checksum, ignoring case.
                                        if (GetMd5Hash(md5.ComputeHash(stream)).Equals(file.FileChecksum, StringComparison.OrdinalIgnoreCase))
                                            // Everything OK.
                                            continue;

                                        file.RequiresUpdate = true;
                                        file.Comment = "Update Available";
                                        array.Update = true;
                                        array.Comment = "Update Available";
                                        array.UpdatableFiles.Add(file.FileName);
                                        _loggingService.LogMessage($"{array.DisplayName}:{file.FileName} - checksum failure");
                                    }
                                }
                            }
                        }
                        // Recomputed from the list collected in this pass, so the flag ends true
                        // only if at least one file was missing or failed its checksum.
                        array.Update = (array.UpdatableFiles.Count > 0);    
                    }
                    else //Not Thresholds -- the rest of the arrays:
                    {
                        // An empty package path means the package is not installed locally, which
                        // IsLocal reflects below.
                        var path = _libraryService.GetPathByPackage(array.PackageName);
                        // Cleared on each check so repeated calls do not accumulate file names
                        // or keep an earlier check's update.
                        array.UpdatableFiles.Clear();
                        array.Update = false;
                        array.Comment = null;
                        array.IsLocal = !string.IsNullOrEmpty(path);

                        // Looks for local entries with the same array name but another package.
                        // Only when no local path exists do they turn the array into a non-local
                        // update.
                        foreach (var unfiltered in localArrayTypesByName.Where(a => a.Key.Equals(array.ArrayName)))
                            foreach (var item in unfiltered.Where(item => !item.PackageName.Equals(array.PackageName, StringComparison.OrdinalIgnoreCase)))
                            {
                                //package name mismatch!
                                if (string.IsNullOrEmpty(path))
                                {
                                    array.Update = true;
                                    array.Comment = "Update available...";
                                    array.IsLocal = false;
                                }
                            }
                        // Arrays with no local install and no pending update have every file
                        // marked as required, skip the file checks and still advance progress.
                        if (!array.IsLocal && !array.Update)
                        {
                            array.Files.SetAllToRequired();
                            OnProgressUpdated(inc++);
                            continue;
                        }
                        using (var md5 = MD5.Create())
                        {
                            foreach (var file in array.Files)
                            {
                                file.RequiresUpdate = false;

                                // Files of type Thresholds_defaults are skipped here, so they keep
                                // RequiresUpdate false.
                                if (file.FileType.Equals("Thresholds_defaults", StringComparison.OrdinalIgnoreCase))
                                    continue;

                                // Each file is resolved relative to the package path and checked
                                // for missing files, then the ADS cache, then the MD5 hash, as in
                                // the thresholds branch.
                                var fname = Path.Combine(path, file.FileName);
                                if (!File.Exists(fname))
                                {
                                    file.RequiresUpdate = true;
                                    file.Comment = "Update Available";
                                    array.Update = true;
                                    _loggingService.LogMessage($"{array.DisplayName}:{file.FileName} - file missing");
                                    array.UpdatableFiles.Add(file.FileName);
                                    continue;
                                }
                                var desc = string.Empty;
                                ADSFile.Read(fname, "meta", out desc);
                                //Attempt a quick ADS meta check first.
                                // the description is "timestamp,md5sum"                
                                if (!string.IsNullOrEmpty(desc))
                                {
                                    var tmp = desc.Split(',');
                                    var wtime = File.GetLastWriteTimeUtc(fname).ToString();
                                    if (tmp.Length == 2 && tmp[0].Equals(wtime, StringComparison.OrdinalIgnoreCase) && 
                                        tmp[1].Equals(file.FileChecksum))
                                    {
                                        // Everything OK.
                                        continue;
                                    }
                                }
                                // run a MD5 check
                                using (var stream = new FileStream(fname, FileMode.Open, FileAccess.Read))
                                {
                                    if (GetMd5Hash(md5.ComputeHash(stream)).Equals(file.FileChecksum, StringComparison.OrdinalIgnoreCase))
                                        // Everything OK.
                                        continue;
                                    file.RequiresUpdate = true;
                                    file.Comment = "Update Available";
                                    array.Update = true;
                                    array.UpdatableFiles.Add(file.FileName);
                                    _loggingService.LogMessage($"{array.DisplayName}:{file.FileName} - checksum failure");
                                }
                            }
                        }
                        // The comment is set only after all files are checked. An array whose
                        // files all pass keeps a null comment and is filtered out below unless
                        // ShowAllArrays is set.
                        if (array.Update)
                        {
                            array.Comment = "Update Available";
                        }
                        OnProgressUpdated(inc++);
                    }
                }
                // The ToList snapshot lets items be removed from Arrays while the loop runs.
                if (!ShowAllArrays)
                    foreach (var item in Arrays.Where(a => string.IsNullOrEmpty(a.Comment) || (!a.IsLocal && !a.Update)).ToList())
                    {
                        Arrays.Remove(item);
                    }
            }
            catch (Exception error)
            {
                // Failures are logged and left in ErrorMsg; arrays already processed keep their
                // updated flags.
                ErrorMsg = error.Message;
                _loggingService.LogException(error);
            }
            return vm;
        }

        /// <summary>
        /// Turns each byte into two lowercase hex digits; for example, bytes 0x0A and 0xFF give
        /// "0aff". A 16-byte MD5 hash gives 32 characters, and empty input gives an empty string.
        /// </summary>
        public static string GetMd5Hash(IEnumerable<byte> data)
        {
            var sb = new StringBuilder();
            foreach (var b in data)
            {
                sb.Append(b.ToString("x2"));
            }
            return sb.ToString();
        }
        

        /// <summary>
        /// Also resets _count to the library's array type count, which changes the scale of later
        /// progress reports.
        /// </summary>
        public int GetLocalArrayTypeCount()
        {
            _count = _libraryService.GetArrayTypes().Count();
            return _count;
        }

        protected void OnProgressUpdated(int inc)
        {
            // The cast comes before the division so it is not integer division. inc starts at 0,
            // so the first report is 0 and each call passes the count of arrays already finished.
            ProgressUpdated?.Invoke((double) inc/_count);
        }

        public delegate void ProgressUpdatedHandler(double percentage);

        public event ProgressUpdatedHandler ProgressUpdated;

        /// <summary>
        /// Runs apt-param-convert.exe on each .axiomgt1.xml or SS1.xml file under LibraryPath whose
        /// .apt2.xml sibling does not yet exist, one file at a time.
        /// </summary>
        public static void Apt1ToApt2Conversion(IConfigurationService configService, ILoggingService logService)
        {
            var files = Directory.GetFiles(configService.LibraryPath, "*.axiomgt1.xml", SearchOption.AllDirectories).ToList();
            files.AddRange(Directory.GetFiles(configService.LibraryPath, "*SS1.xml", SearchOption.AllDirectories));

            // Path.ChangeExtension replaces only the last extension. For example, "a.axiomgt1.xml"
            // is tested as "a.axiomgt1.apt2.xml", and only files without that sibling are
            // converted.
            var convertibles = files
                .Select(file => new {file=file, test = Path.ChangeExtension(file, ".apt2.xml")})
                .Where(a => !File.Exists(a.test))
                .Select(a => a.file)
                .ToList();

            // Returns before any process is created when every file already has its converted
            // sibling.
            if (convertibles.Count == 0)
                return;

            // One Process object is reused for every file and only Arguments changes between runs.
            // Both output streams are redirected, no window is shown, and the working directory is
            // the log directory.
            var process = new Process() {StartInfo =
            {
                CreateNoWindow = true, RedirectStandardError = true, RedirectStandardOutput = true,
                UseShellExecute = false,WorkingDirectory = configService.LogDirectory,
                    FileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "apt-param-convert.exe"),
            }
            };

            var map = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "axiom_param_conversion.txt");
            foreach (var file in convertibles)
            {
                // Passes the input file, the mapping file from the application directory, the
                // input's own directory as the output location, and one shared log file for all
                // runs.
                process.StartInfo.Arguments = $"--i \"{file}\" -m \"{map}\" -O \"{Path.GetDirectoryName(file)}\" --log-file \"{Path.Combine(configService.LogDirectory, "apt1-param-convert.log")}\"";
                try
                {
                    logService.LogMessage(process.StartInfo.Arguments);
                    process.Start();
                    // Both redirected pipes are read to their end, so a full pipe cannot block the
                    // converter; blocks until it exits before the next file starts.
                    var errors = process.StandardError.ReadToEndAsync();
                    process.StandardOutput.ReadToEnd();
                    process.WaitForExit();
                    errors.Wait();
                }
                catch (Exception e)
                {
                    // A start failure is logged and the loop moves on to the next file.
                    logService.LogException(e);
                } 
            }
            // Disposed once after the loop, since the same instance served every conversion.
            process.Dispose();
        }


        #endregion
    }
}
