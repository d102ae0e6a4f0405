using AGATHA_Resources;
using System;
using System.Linq;

namespace NetAffxLibraryHandler
{
    /// <summary>
    /// List entry for the update chooser; every property except PackageName raises change
    /// notification, so bound views refresh when it is edited.
    /// </summary>
    public class NetAffxList : BaseVM
    {
        #region Private Parts

        private bool _update;
        private string _name;
        private string _arrayName;
        private string _packageName;
        private string _comment;
        private bool _isLocal;
        private bool _isCatelog;
        private bool _isForceDownload;

        #endregion Private Parts

        #region Interface

        /// <summary>
        /// Whether to update this item when the time comes
        /// </summary>
        public bool Update
        {
            get { return _update; }
            set
            {
                _update = value;
                OnPropertyChanged("Update");
            }
        }

        /// <summary>
        /// Customer friendly name for display to the user
        /// </summary>
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                OnPropertyChanged("Name");
            }
        }

        /// <summary>
        /// Name of the array, used internally
        /// </summary>
        public string ArrayName
        {
            get { return _arrayName; }
            set
            {
                _arrayName = value;
                OnPropertyChanged("ArrayName");
            }
        }

        /// <summary>
        /// This setter raises no change notification, so a bound view will not see a later change
        /// to it.
        /// </summary>
        public string PackageName
        {
            get { return _packageName; }
            set { _packageName = value; }
        }

        /// <summary>
        /// Comments about this array, may include status information
        /// </summary>
        public string Comments
        {
            get { return _comment; }
            set
            {
                _comment = value;
                OnPropertyChanged("Comments");
            }
        }

        /// <summary>
        /// Is the library locally specified and not from the server?
        /// </summary>
        public bool IsLocal
        {
            get { return _isLocal; }
            set
            {
                _isLocal = value;
                OnPropertyChanged("IsLocal");
            }
        }

        /// <summary>
        /// Is this item a placeholder of one that hasn't been downloaded yet?
        /// </summary>
        public bool IsCatelog
        {
            get { return _isCatelog; }
            set
            {
                _isCatelog = value;
                OnPropertyChanged("IsCatelog");
            }
        }

        /// <summary>
        /// Should we ignore the version check and download the latest file?
        /// Used for MD5 library files whose version may not change frequently enough
        /// to keep the md5 files current.
        /// </summary>
        public bool IsForceDownload
        {
            get { return _isForceDownload; }
            set
            {
                _isForceDownload = value;
                OnPropertyChanged("IsForceDownload");
            }
        }

        /// <summary>
        /// Array data from the server
        /// </summary>
        public NetAffxArray ArrayData { get; set; }

        /// <summary>
        /// String file list from library xml array
        /// </summary>
        public string UpdatableFiles { get; set; }

        #endregion Interface
    }
}
