using System;
using System.IO;

/// <summary>
/// Opens a writer for a file, handing back the exception instead of throwing it (a locked or missing path).
/// </summary>
public static class StreamWriterWrapper
{
    public static TextWriter GetStreamWriter(Func<string, StreamWriter> createWriter, string path, out Exception exception)
    {
        exception = null;
        try
        {
            return createWriter(path);
        }
        catch (Exception e)
        {
            exception = e;
            return null;
        }
    }
}
