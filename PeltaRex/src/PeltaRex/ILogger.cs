namespace PeltaRex
{
    /// <summary>
    /// What Logger offers: the message writers, each queued and written by Logger's background task.
    /// </summary>
    public interface ILogger
    {
        void WriteLine(string msg);
        void WriteError(string errorMsg);
        void WriteError(string errorObject, string errorAction, string errorMsg);
        void WriteWarning(string errorObject, string errorAction, string errorMsg);
    }
}
