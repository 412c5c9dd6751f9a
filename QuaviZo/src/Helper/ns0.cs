/*
 * Declares a logging contract with plain, error and warning messages, the richer forms adding
 * object and action context, and a [Flags] enum of thumbnail options that combine bitwise.
 */
using System;

namespace QuaviZo.Helper;


public interface ILogger
{
    void WriteLine(string name, string msg);
    void WriteError(string name, string errorMsg);
    void WriteError(string errorObject, string name, string errorAction, string errorMsg);
    void WriteWarning(string errorObject, string name, string errorAction, string errorMsg);
}

[Flags]
public enum ThumbnailOptions
{
    None = 0,
    BiggerSizeOk = 1,
    InMemoryOnly = 2,
    IconOnly = 4,
    ThumbnailOnly = 8,
    InCacheOnly = 16
}
