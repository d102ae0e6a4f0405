// Stand-in for the host application: its configuration, kept in a plain key=value settings file.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AGATHA_Library
{
    /// <summary>
    /// Reads netaffx.url, netaffx.host, download.timeout, connection.timeout and the folders
    /// library.folder, thresholds.folder, log.folder and temp.folder (relative to the settings
    /// file's folder); a key the file lacks gives the default passed in. Global settings are
    /// written back to the file.
    /// </summary>
    public class ConfigurationService : IConfigurationService
    {
        private readonly string _file;
        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();

        public ConfigurationService(string settingsFile)
        {
            _file = Path.GetFullPath(settingsFile);
            foreach (var pair in File.ReadAllLines(_file).Where(l => !l.StartsWith("#")).Select(l => l.Split(new[] { '=' }, 2)).Where(p => p.Length == 2))
                _settings[pair[0].Trim()] = pair[1].Trim();
        }

        public string LibraryPath => Folder("library.folder", "library");
        public string LogDirectory => Folder("log.folder", "logs");
        public string TempDirectory => Folder("temp.folder", "temp");
        public string GetDefaultThresholdConfigsDir() => Folder("thresholds.folder", "thresholds");

        public string GetNetAffxUrl(string defaultUrl) => Get("netaffx.url", defaultUrl);
        public string GetHostName(string defaultHostName) => Get("netaffx.host", defaultHostName);
        public int GetDownloadTimeout(int defaultTimeout) => int.Parse(Get("download.timeout", defaultTimeout.ToString()));
        public int GetConnectionTimeout(int defaultTimeout) => int.Parse(Get("connection.timeout", defaultTimeout.ToString()));

        public string GetGlobalSetting(string key, string section) => Get(key, null);

        public void SetGlobalSetting(string key, string value, string section)
        {
            _settings[key] = value;
            var lines = File.ReadAllLines(_file).Where(l => !l.StartsWith(key + "=")).ToList();
            lines.Add(key + "=" + value);
            File.WriteAllLines(_file, lines);
        }

        private string Get(string key, string defaultValue)
        {
            string value;
            return _settings.TryGetValue(key, out value) ? value : defaultValue;
        }

        private string Folder(string key, string defaultFolder)
        {
            return Directory.CreateDirectory(Path.Combine(Path.GetDirectoryName(_file), Get(key, defaultFolder))).FullName;
        }
    }
}
