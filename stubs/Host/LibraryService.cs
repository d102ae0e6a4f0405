// Stand-in for the host application: its library of array types, read from the configured library folder.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AGATHA_Library
{
    /// <summary>
    /// Each folder in the library folder is one package (the folder's name) of the array type
    /// named by the folder's name up to its first '.'.
    /// </summary>
    public class LibraryService : ILibraryService
    {
        private readonly IConfigurationService _configurationService;

        public LibraryService(IConfigurationService configurationService)
        {
            _configurationService = configurationService;
        }

        public IEnumerable<ArrayType> GetArrayTypes()
        {
            return Directory.GetDirectories(_configurationService.LibraryPath)
                .Select(Path.GetFileName)
                .Select(package => new ArrayType { ArrayTypeName = package.Split('.')[0], PackageName = package })
                .ToList();
        }

        public string GetPathByPackage(string packageName)
        {
            var path = Path.Combine(_configurationService.LibraryPath, packageName);
            return Directory.Exists(path) ? path : string.Empty;
        }
    }
}
