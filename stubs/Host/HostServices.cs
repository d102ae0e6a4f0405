// Stand-in for the host application: its logging and dialog services, which print to standard output.
using System;

namespace AGATHA_Library
{
    public class LoggingService : ILoggingService
    {
        public void LogMessage(string message) => Console.WriteLine(message);
        public void LogException(Exception exception) => Console.WriteLine(exception);
    }

    public class DialogService : IDialogService
    {
        private bool _isCancelling;

        public bool IsCancelling
        {
            get { return _isCancelling; }
            set
            {
                _isCancelling = value;
                IsCancellingChanged?.Invoke();
            }
        }

        public event Action IsCancellingChanged;

        public string Message { set { Console.WriteLine(value); } }

        public double Progress { get; set; }

        public void ShowMessage(string message, string title = null, DialogButtons buttons = DialogButtons.OK, bool isError = false)
        {
            Console.WriteLine(message);
        }
    }
}
