// Stand-in for the host application: the service types that it hands the library.
using System;
using System.Collections.Generic;

namespace AGATHA_Library
{
    public interface IConfigurationService
    {
        string LibraryPath { get; }
        string LogDirectory { get; }
        string TempDirectory { get; }
        string GetNetAffxUrl(string defaultUrl);
        string GetHostName(string defaultHostName);
        int GetDownloadTimeout(int defaultTimeout);
        int GetConnectionTimeout(int defaultTimeout);
        string GetDefaultThresholdConfigsDir();
        string GetGlobalSetting(string key, string section);
        void SetGlobalSetting(string key, string value, string section);
    }

    public enum DialogButtons
    {
        OK
    }

    public interface IDialogService
    {
        bool IsCancelling { get; set; }
        event Action IsCancellingChanged;
        string Message { set; }
        double Progress { set; }
        void ShowMessage(string message, string title = null, DialogButtons buttons = DialogButtons.OK, bool isError = false);
    }

    public interface ILoggingService
    {
        void LogMessage(string message);
        void LogException(Exception exception);
    }

    /// <summary>
    /// An array type in the local library: the array it is for and the package that holds it.
    /// </summary>
    public class ArrayType
    {
        public string ArrayTypeName { get; set; }
        public string PackageName { get; set; }
    }

    public interface ILibraryService
    {
        IEnumerable<ArrayType> GetArrayTypes();
        string GetPathByPackage(string packageName);
    }

    public interface IValidateDialog
    {
        bool Validate(out string error);
    }
}
