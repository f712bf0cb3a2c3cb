/*
 * Logging provider that creates a new SqlLogger for each CreateLogger call; Dispose only sets a
 * flag, so a repeated Dispose returns early.
 */
using Microsoft.Extensions.Logging;
using System;

namespace Gardavia.EF;
public class LoggerProvider : ILoggerProvider
{
    protected bool disposedValue = false;
    public ILogger CreateLogger(string categoryName) => new SqlLogger(categoryName);
    protected virtual void Dispose(bool disposing)
    {
        if (disposedValue) return;
        if (disposing)
        {
        }

        disposedValue = true;
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }
}
