/*
 * Builds an in-memory catalog of downloadable array libraries from a JSON document keyed by array
 * id. InitializeArrays deserializes the JSON into dynamic objects and first adds a synthetic
 * "Analysis Thresholds" entry to the collection. It then adds one catalog entry per key, walking
 * each entry's nested file lists. Files of type "Thresholds_defaults" are pooled into the shared
 * thresholds entry, and all other files stay with their own array. ParseDateTime turns each file's
 * "date" string into a DateTime.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using AGATHA_Library;
using Newtonsoft.Json;

namespace NetAffxLibraryHandler
{
    public class NetAffxLibraryFiles
    {
        public  NetAffxArrayCollection NetAffxArrays { get; set; }
        /// <summary>
        /// Invariant culture keeps date parsing independent of the machine's regional settings.
        /// </summary>
        private static readonly CultureInfo _provider = CultureInfo.InvariantCulture;
        private const string DateFormatExact = "yyyyMMdd";
        private const string TimeFormatExact = "HH:mm:ss";
        private static readonly char[] TokenSplit = new[] { '-' };
        /// <summary>
        /// The constructor is private and every member used is static, so callers go through
        /// InitializeArrays rather than creating instances.
        /// </summary>
        private NetAffxLibraryFiles()
        {
        }
        ///<summary>
        /// generate a collection of NetAffxarray json
        /// </summary>
        public static NetAffxArrayCollection InitializeArrays(string data)
        {
            var values = JsonConvert.DeserializeObject<Dictionary<string, dynamic>>(data);
            // The collection is stamped with the local time at which this catalog was built.
            var arrays = new NetAffxArrayCollection(DateTime.Now);

            // The shared thresholds entry is added before any real array, so it always comes first
            // in the collection. Its Files stays null unless at least one threshold file is found.
            var thresholds = new NetAffxArray
            {
                ArrayName = "Analysis Thresholds",
                Comment = null,
                DisplayName = "Analysis Thresholds",
                IsCatelog = true,
                IsLocal = false,
                PackageName = string.Empty,
                Update = true,
                Version = "0"
            };
            arrays.Add(thresholds);


            // This set tracks threshold file names across all arrays, so a defaults file listed by
            // several arrays is added only once.
            var thresholdFileNames = new HashSet<string>();
            foreach (var arrayId in values.Keys)
            {
                var array = new NetAffxArray
                {
                    ArrayName = values[arrayId].name,
                    DisplayName = values[arrayId].display,
                    PackageName = values[arrayId].package,
                    Version = values[arrayId].version,
                    IsCatelog = true,
                    IsLocal = false,
                    Comment = null,
                    VersionDate = values[arrayId].version_date
                };
                arrays.Add(array);

                array.Files = new NetAffxFileCollection();

                // Files are nested three levels deep: the outer list, then each library or CD
                // group, then the file records inside it.
                foreach (var libOrCd in values[arrayId].files)
                {
                    foreach (var libOrCdEntry in libOrCd)
                    {
                        foreach (var fileData in libOrCdEntry)
                        {
                            // The comparison is exact and case-sensitive, so any other spelling of
                            // the type is treated as an ordinary array file.
                            if ((string)fileData.type == "Thresholds_defaults")
                            {
                                // On a repeated name, the first occurrence wins and later records
                                // are skipped entirely.
                                if (thresholdFileNames.Contains((string)fileData.name)) continue;

                                thresholdFileNames.Add((string)fileData.name);

                                if (thresholds.Files == null)
                                {
                                    thresholds.Files = new NetAffxFileCollection();
                                }

                                var currFile = new NetAffxFile()
                                        {
                                            FileType = fileData.type,
                                            ActualSize = fileData.size_actual,
                                            CompressedSize = fileData.size_compressed,
                                            CompressedType = fileData.compression_type,
                                            UrlPath = fileData.path,
                                            FileName = fileData.name,
                                            Description = fileData.description,
                                            ZipChecksum = fileData.zip_checksum,
                                            FileChecksum = fileData.file_checksum,
                                            Comment = null,
                                            CreatedDate = ParseDateTime((string)fileData.date)
                                        };

                                thresholds.Files.Add(currFile);
                            }
                            else
                            {
                                var tempFile = new NetAffxFile
                                                   {
                                                       FileType = fileData.type,
                                                       ActualSize = fileData.size_actual,
                                                       CompressedSize = fileData.size_compressed,
                                                       CompressedType = fileData.compression_type,
                                                       UrlPath = fileData.path,
                                                       FileName = fileData.name,
                                                       Description = fileData.description,
                                                       ZipChecksum = fileData.zip_checksum,
                                                       FileChecksum = fileData.file_checksum,
                                                       Comment = null,
                                                       CreatedDate = ParseDateTime((string)fileData.date)
                                                   };

                                array.Files.Add(tempFile);
                            }
                        }
                    }
                }
            }
            return arrays;
        }
        /// <summary>
        /// Expects "yyyyMMdd-HH:mm:ss". For example, "20150312-14:05:09" splits into "20150312" and
        /// "14:05:09" and yields 12 March 2015 14:05:09. Any text after a second hyphen is ignored.
        /// </summary>
        public static DateTime ParseDateTime(string date)
        {
            try
            {


                var subStrings = date.Split(TokenSplit);
                var d1 = DateTime.ParseExact(subStrings[0], DateFormatExact, _provider);
                // Parsing the time alone gives today's date with that time, so only its hour,
                // minute and second are used below.
                var d = DateTime.ParseExact(subStrings[1], TimeFormatExact, _provider);
                return d1.Add(new TimeSpan(d.Hour, d.Minute, d.Second));
            }
            catch (Exception)
            {
                // A null string, a missing time part or a malformed value all end here and return
                // tick zero, DateTime.MinValue, instead of throwing.
                return new DateTime(0);
            }
        }
    }
}
