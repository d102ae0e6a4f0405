using System.IO.Compression;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace NetAffxLibraryHandler
{
	/// <summary> User control displaying Affymetrix libraries that can be downloaded. </summary>
	public partial class LibraryList : UserControl
	{
		#region constructors

		/// <summary> Constructor. </summary>
		public LibraryList()
		{
			// Loads the XAML-defined content; must run before any element is accessed.
			InitializeComponent();
		}

		#endregion constructors



		#region properties

		/// <summary> The VM of this page. </summary>
		public LibraryListVM VM
		{
			// The 'as' cast yields null when DataContext is unset or holds another type, so
			// callers must check for null before use.
			get { return DataContext as LibraryListVM; }
			// Assigning DataContext also flows to child elements unless they set their own.
			set { DataContext = value; }
		}

		#endregion properties

	}

	/// <summary> A class for passing Download information between the background thread and the UI thread. </summary>
	class DownloadInfo
	{
		public string PackageName;
		public string FileType;
		public string SourceFile;
		public string FileName;
		public string Checksum;
	}
}
