/*
 * Receives Emit messages as HTTP request paths. The leading slashes of each request's path are
 * stripped and the rest is passed to HandleMessage, so a request for "/1:3.5" delivers "1:3.5".
 * Run blocks on GetContext in a long-running task and hands each context to a thread-pool work
 * item, which answers "OK", or status 500 if handling throws.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SelreLin.Servers.Types;
using Serilog;

namespace SelreLin.Servers;

public class HttpEmitServer : EmitServer
{
    private HttpListener _httpListener = null!;

    public HttpEmitServer(IServerHandler handler, int port) : base(handler)
    {
        if (Running)
            return;

        _httpListener = new HttpListener();
        // The wildcard prefix binds the listener to every host name on the given port.
        _httpListener.Prefixes.Add($"http://*:{port}/");
        _httpListener.Start();

        new Task(Run, TaskCreationOptions.LongRunning).Start();
        OnStarted();
    }

    public override void Stop()
    {
        if (!Running)
            return;

        _httpListener?.Stop();
        _httpListener = null!;
        OnStopped();
    }

    private void Run()
    {
        try
        {
            while (_httpListener.IsListening)
            {
                // GetContext is evaluated before the work item is queued, so this loop blocks
                // until a request arrives. Once Stop stops the listener, the loop throws and the
                // outer catch ends it.
                ThreadPool.QueueUserWorkItem(c =>
                {
                    var context = c as HttpListenerContext ?? throw new InvalidOperationException();
                    try
                    {
                        string? message = context.Request.Url?.AbsolutePath;
                        HandleMessage(message?.TrimStart('/'));

                        var buf = Encoding.ASCII.GetBytes("OK");
                        context.Response.ContentLength64 = buf.Length;
                        context.Response.OutputStream.Write(buf, 0, buf.Length);
                    }
                    catch (Exception e)
                    {
                        context.Response.StatusCode = 500;
                        Log.Error(e, "Emit http server");
                    }
                    finally
                    {
                        try
                        {
                            // Closing the output stream completes the response; failures here are
                            // swallowed so the work item does not throw.
                            context.Response.OutputStream.Close();
                        }
                        catch
                        {
                            // Ignore
                        }
                    }
                }, _httpListener.GetContext());
            }
        }
        catch (Exception e)
        {
            Log.Error(e, "Http emit server listen");
        }
    }
}
