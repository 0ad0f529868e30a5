using System.IO.Pipes;

namespace LordaNia.Common;

/// <summary>The single-instance guard: a named pipe server that this instance holds.</summary>
public static class Pipe
{
    private const string name = "Fontoscope";
    private static NamedPipeServerStream? server;

    public static bool InitServer()
    {
        // On Linux a second process would take the pipe's socket over: connect first to see whether someone holds it
        try
        {
            using var client = new NamedPipeClientStream(".", name, PipeDirection.Out);
            // A connection within 200 ms means another instance holds the pipe, so this one
            // reports false.
            client.Connect(200);
            return false;
        }
        catch (TimeoutException)
        {
        }

        try
        {
            // At most one server instance: creating it throws IOException when the name is already
            // served. The field keeps it alive for the process.
            server = new NamedPipeServerStream(name, PipeDirection.In, 1);
            return true;
        }
        catch (IOException)
        {
            return false;
        }
    }
}
