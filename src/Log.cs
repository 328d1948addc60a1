/*
 * Holds an optional event log and stream writer. Disposing closes the writer if one is set,
 * through the usual Dispose(bool) pattern.
 */
using System;
using System.Diagnostics;
using System.IO;

class Log : IDisposable
{
    public EventLog eventlog;
    public StreamWriter writer;

    public Log() { }

    private void CloseWriter()
    {
        this.writer?.Close();
    }

    protected virtual void Dispose(bool disposing)
    {
        if (disposing)
        {
            this.writer?.Close();
        }
    }
    public void Dispose() {
        Dispose(true);
        GC.SuppressFinalize(this);
    }
}
