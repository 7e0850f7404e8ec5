using System;
using System.Diagnostics;

/// <summary>
/// Writes one line per call through System.Diagnostics.Trace: time, level, the writing class, the
/// function and the message (and the HRESULT for errors). Compiled into each part that logs.
/// </summary>
internal static class LogWriter<T>
{
    public static void log_info(string message, string function)
    {
        write("INFO", function, message);
    }

    public static void log_trace(string message, string function)
    {
        write("TRACE", function, message);
    }

    public static void log_error(string message, int hresult, string function)
    {
        write("ERROR", function, string.Format("{0} (HRESULT 0x{1:X8})", message, hresult));
    }

    private static void write(string level, string function, string message)
    {
        Trace.WriteLine(string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} {1} {2}.{3}: {4}",
            DateTime.Now, level, typeof(T).Name, function, message));
    }
}
