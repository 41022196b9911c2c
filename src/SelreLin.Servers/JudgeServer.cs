/*
 * Accepts judge connections on TCP port 8001 and keeps one JudgeServerClient per connection in
 * _clients, guarded by _clientLock. RunTcp accepts sockets in a loop on a long-running task. Each
 * client's received data, like that of the optional WindClient, is forwarded through OnReceived,
 * and its Closed event removes it from the list. Broadcast pushes a message to every listed
 * client. Stop stops the listener, cancels the shared cancellation source, stops the wind client
 * and closes each client, then waits for the accept task.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using SelreLin.Lib;
using SelreLin.Lib.Extensions;
using SelreLin.Servers.Types;
using Serilog;

namespace SelreLin.Servers;

public class JudgeServer : ReceiverServer
{
    private const int WindTimeout = 3000;
    private readonly object _clientLock = new();
    private readonly List<JudgeServerClient> _clients;

    private readonly CancellationTokenSource _cancellation;
    private IJudgeDataProvider? _dataProvider;
    private Task? _runTask;
    private TcpListener? _tcp;

    public JudgeServer(IServerHandler handler, IJudgeDataProvider dataProvider, WindClient? windClient, string? ecPassword, CancellationTokenSource cancellation) : base(handler)
    {
        _clients = new List<JudgeServerClient>();
        _cancellation = cancellation;

        WindClient = windClient;
        // Wind readings are raised through the same OnReceived path as client data.
        WindClient?.Received += (_, e) => OnReceived(e);
        Start(dataProvider, ecPassword);
    }

    public string? EquipmentControlPassword { get; private set; }
    public WindClient? WindClient { get; }
    public bool WindEnabled { get; private set; }
    public bool DisplayWindSpeed { get; private set; }

    private void Start(IJudgeDataProvider dataProvider, string? ecPassword)
    {
        if (Running)
            return;

        _dataProvider = dataProvider ?? throw new ArgumentNullException(nameof(dataProvider));
        EquipmentControlPassword = ecPassword;
        WindEnabled = WindClient != null;

        try
        {
            StartTcp();
            Log.Information("Started judge server");
            OnStarted();
        }
        catch
        {
            // Running is set so the guard in Stop lets the cleanup run for a partly started
            // server; the original exception is then rethrown.
            Running = true;
            Stop();
            throw;
        }
    }

    public override void Stop()
    {
        if (!Running)
            return;

        _tcp?.Stop();
        _tcp = null;

        _cancellation.Cancel();
        WindClient?.Stop();
        WindEnabled = false;
        _dataProvider = null;

        // A copy is iterated because each client's Closed handler removes that client from
        // _clients.
        foreach (var client in _clients.ToArray())
            client.Close();

        Log.Information("Stopped judge server");
        OnStopped();

        // The accept task is waited on last, after the listener has been stopped; RunTcp leaves
        // its loop only once Running is false.
        if (_runTask != null)
        {
            _runTask.Wait();
            _runTask = null;
        }
    }

    public void Broadcast(JudgeObject message)
    {
        if (!Running)
            return;

        lock (_clientLock)
        {
            foreach (var client in _clients)
                Task.Run(() => client.SendMessage(message));
        }
    }

    private void StartTcp()
    {
        _tcp = new TcpListener(IPAddress.IPv6Any, 8001);
        // Turning off IPv6Only makes the IPv6 listener dual-stack, so IPv4 clients can connect
        // too.
        _tcp.Server.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
        _tcp.Start();

        _runTask = new Task(RunTcp, TaskCreationOptions.LongRunning);
        _runTask.Start();
    }

    private void RunTcp()
    {
        Running = true;
        while (Running)
        {
            TcpClient tcpClient;
            try
            {
                tcpClient = _tcp!.AcceptTcpClient();
            }
            catch
            {
                // Accept failures, including those after Stop has stopped the listener, are
                // skipped, and the loop checks Running again.
                continue;
            }

            try
            {
                var client = new JudgeServerClient(this, tcpClient, _dataProvider!);
                client.Received += (_, e) => OnReceived(e);
                client.Closed += (_, _) =>
                {
                    lock (_clientLock)
                    {
                        _clients.Remove(client);
                    }
                };

                lock (_clientLock)
                {
                    _clients.Add(client);
                }

                client.Start();
            }
            catch (Exception e)
            {
                Log.Error(e, "Handle judge server client");
            }
        }
    }
}
