/*
 * Plain data holders describe an array package and the files it contains, and a collection type
 * can flag every file for update. NetAffxArray groups name, version and package fields with its
 * file collection. Each NetAffxFile carries sizes, checksums, a URL path and its own
 * RequiresUpdate flag.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using System.IO.Compression;
using System.Windows.Threading;

namespace NetAffxLibraryHandler
{
    public class NetAffxArray
    {
        /// <summary>
        /// The field is readonly, so the list created in the constructor can be filled but never
        /// replaced.
        /// </summary>
        public readonly List<String> UpdatableFiles;

        public NetAffxArray()
        {
            UpdatableFiles = new List<string>();
            // ForceCheck is set to false explicitly; the other bool properties also start false by
            // default.
            ForceCheck = false;
        }

        public string DisplayName { get; set; }
        public string VersionDate { get; set; }
        public string ArrayName { get; set; }
        public string PackageName { get; set; }
        public string Version { get; set; }
        public NetAffxFileCollection Files { get; set; }
        public bool Update { get; set; }
        public string Comment { get; set; }
        public bool IsLocal {get; set;}
        public bool IsCatelog { get; set; }
        public bool ForceCheck { get; set; }
    }

    public class NetAffxFileCollection : Collection<NetAffxFile>
    {
        /// <summary>
        /// used before downloading to make sure we get 'em all
        /// </summary>
        public void SetAllToRequired()
        {
            // Sets the flag on every file, including ones already current; an empty collection is
            // left as it is.
            foreach (NetAffxFile file in this)
                file.RequiresUpdate = true;
        }
    }

    public class NetAffxFile
    {
        public string FileType { get; set; }
        public long ActualSize { get; set; }
        public long CompressedSize { get; set; }
        public string CompressedType { get; set; }
        public string UrlPath { get; set; }
        public DateTime CreatedDate { get; set; }
        public string FileName { get; set; }
        public string FileChecksum { get; set; }
        public string ZipChecksum { get; set; }
        public string Description { get; set; }
        public string Comment { get; set; }
        public bool RequiresUpdate { get; set; }
    }
}
