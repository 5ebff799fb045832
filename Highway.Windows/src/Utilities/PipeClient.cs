using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using System.Collections.Concurrent;
using System.IO.Pipes;

namespace Highway.Windows.Utilities;

/// <summary>
/// Client class to communicate with the server through a named pipe
/// </summary>
/// <param name="logger"></param>
public class PipeClient(ILogger<PipeClient> logger) : IDisposable, IAsyncDisposable
{
    private NamedPipeClientStream? PipeToServer { get; set; }
    private NamedPipeClientStream? PipeFromServer { get; set; }
    private readonly JsonSerializerSettings _serializerSettings = new()
    {
        ContractResolver = new CamelCasePropertyNamesContractResolver()
    };
    private ConcurrentQueue<string> OutputMessageQueue { get; set; } = new();
    private ConcurrentQueue<string> InputMessageQueue { get; set; } = new();
    private CancellationTokenSource _monitorTaskCancellationTokenSource = new();
    private Task<bool>? _monitorTask;
    private const string PipeNameToServer = "PipeToMapleLeafServer";
    private const string PipeNameFromServer = "PipeFromMapleLeafServer";
    private const string ClientName = "highway";

    /// <summary>
    /// Boolean indicating if the client is connected to the server
    /// </summary>
    public bool IsConnected => PipeFromServer?.IsConnected == true && PipeToServer?.IsConnected == true;

    /// <summary>
    /// Boolean indicating if the client monitor task has faulted
    /// </summary>
    public bool IsFaulted => _monitorTask?.IsFaulted == true;

    /// <summary>
    /// Event raised when PipeData is received
    /// </summary>
    public event EventHandler<PipeData>? PipeDataReceived;

    /// <summary>
    /// The finalizer disposes both pipes if the owner never did.
    /// </summary>
    ~PipeClient()
    {
        Dispose();
    }
    public void Dispose()
    {
        _monitorTaskCancellationTokenSource.Cancel();
        PipeFromServer?.Dispose();
        PipeToServer?.Dispose();
    }

    public async ValueTask DisposeAsync()
    {
        await _monitorTaskCancellationTokenSource.CancelAsync();
        if (PipeToServer is not null)
        {
            await PipeToServer.DisposeAsync();
        }
        if (PipeFromServer is not null)
        {
            await PipeFromServer.DisposeAsync();
        }
    }


    /// <summary>
    /// Start the client, by default it has a timeout of 4s in case there
    /// are communication issues with the server process
    /// </summary>
    /// <param name="msTimeout"></param>
    /// <exception cref="InvalidOperationException"></exception>
    /// <exception cref="TimeoutException"></exception>
    public async Task StartAsync(int msTimeout = 4000)
    {
        // A second start is rejected while the pipes are up or a previous monitor task is still
        // running.
        if (IsConnected || (_monitorTask is not null && !_monitorTask.IsCompleted))
        {
            throw new InvalidOperationException("Client is already connected");
        }

        // This token only limits connecting. With the default 4000, both connect attempts together
        // are abandoned after 4 s. The running loops use a separate token, so this timeout never
        // stops them.
        CancellationToken connectCt = new CancellationTokenSource(msTimeout).Token;
        // A cancelled source cannot be reset, so every start gets a new one. StopAsync cancels it.
        _monitorTaskCancellationTokenSource = new CancellationTokenSource();
        CancellationToken monitorCt = _monitorTaskCancellationTokenSource.Token;

        logger.LogInformation("Connecting to MapleLeaf server");
        _monitorTask = Task.Run(() => ConnectAndMonitorPipes(connectCt, monitorCt), monitorCt);

        // Wait until connected. If monitor task ends or fails then return. This will
        // allow for the fault to be inspected
        while (IsConnected == false || _monitorTask.IsCompleted)
        {
            if (_monitorTask.IsCompleted)
            {
                await _monitorTask;
                return;
            }
            await Task.Delay(100);
        }
    }


    /// <summary>
    /// Stop the client and return if there were any fault conditions
    /// </summary>
    /// <returns>bool indicating if any faults were detected when the client was running</returns>
    public async Task<bool> StopAsync()
    {
        // If the client is not running, report how the last run ended. If it was never started,
        // report true. Loops still running after the pipes closed are stopped like connected ones.
        if (_monitorTask is null or { IsCompleted: true })
        {
            return _monitorTask?.IsCompletedSuccessfully ?? true;
        }
        // Cancelling makes all three loops exit normally, so a clean stop returns true.
        await _monitorTaskCancellationTokenSource.CancelAsync();
        return await _monitorTask;
    }

    /// <summary>
    /// Send a message to the server and wait for a response for a specified number
    /// of seconds (default is 4s)
    /// </summary>
    /// <param name="requestMessage"></param>
    /// <param name="responseFilter"></param>
    /// <param name="msTimeout"></param>
    /// <returns>PipeData response</returns>
    public async Task<PipeData> SendMessageAsync(PipeMessage requestMessage, PipeMessage[]? responseFilter = null, int msTimeout = 4000)
    {
        TaskCompletionSource<PipeData> taskCompletionSource = new();
        CancellationTokenSource cts = new(msTimeout);

        logger.LogDebug("Sending MapleLeaf server request: {request}", requestMessage);
        // The handler is attached before the request goes out, so a quick reply is not missed.
        PipeDataReceived += OnMessageReceived;
        SendCommand(requestMessage);

        void OnMessageReceived(object? sender, PipeData data)
        {
            // A null filter accepts the first reply. Only HighwayResponse messages are ever raised
            // (see MonitorAndDelegate), so a filter without that value never matches.
            if (responseFilter is null || responseFilter.Contains(data.Message))
            {
                taskCompletionSource.TrySetResult(data);
            }
        }

        PipeData response;
        try
        {
            // This throws a cancellation exception if no matching reply arrives within msTimeout
            // milliseconds.
            response = await taskCompletionSource.Task.WaitAsync(cts.Token);
        }
        finally
        {
            PipeDataReceived -= OnMessageReceived;
        }
        logger.LogDebug("MapleLeaf server says: {response}", response);
        return response;
    }

    /// <summary>
    /// Send a message to the server and do not wait for a response
    /// </summary>
    /// <param name="message"></param>
    public void SendCommand(PipeMessage message)
    {
        // The client name identifies the sender. The modifiers are left empty.
        PipeData pipeData = new(message, ClientName,"","","");
        // Property names go out in camelCase. The enum is written as its number.
        OutputMessageQueue.Enqueue(JsonConvert.SerializeObject(pipeData, _serializerSettings));
    }

    /// <summary>
    /// This is the main task that connects to the pipe server and creates and monitors
    /// child tasks that send and receive data to and from the server
    /// </summary>
    /// <param name="connectionCancellationToken"></param>
    /// <param name="monitorCancellationToken"></param>
    /// <returns></returns>
    private async Task<bool> ConnectAndMonitorPipes(CancellationToken connectionCancellationToken, CancellationToken monitorCancellationToken)
    {
        try
        {
            if (monitorCancellationToken.IsCancellationRequested)
            {
                logger.LogInformation("ConnectAndMonitor pipes task cancelled");
                return false;
            }

            // The pipes of an earlier start are closed before new ones replace them.
            PipeToServer?.Dispose();
            PipeFromServer?.Dispose();
            // These are two one-way pipes on the local machine: requests go out on one and replies
            // come in on the other.
            PipeToServer = new NamedPipeClientStream(".",
                PipeNameToServer,
                PipeDirection.Out,
                PipeOptions.Asynchronous);

            PipeFromServer = new NamedPipeClientStream(".",
                PipeNameFromServer,
                PipeDirection.In,
                PipeOptions.Asynchronous);

            // This will result in an exception if the server has not been properly started
            await PipeToServer.ConnectAsync(connectionCancellationToken);
            // The outgoing pipe connects first. Both connects share one timeout.
            await PipeFromServer.ConnectAsync(connectionCancellationToken);

            // Connected, start the 2 tasks to send and receive
            Task sendTask = SendMessages(PipeToServer, monitorCancellationToken);
            Task receiveTask = ReceiveMessages(PipeFromServer, monitorCancellationToken);
            Task monitorTask = MonitorAndDelegate(monitorCancellationToken);
            logger.LogDebug("Connected to and monitoring pipe server");

            // This completes only when all three tasks end. If the receive loop stops because the
            // pipe closed, sending and dispatching continue until cancelled.
            await Task.WhenAll(sendTask, receiveTask, monitorTask);
            logger.LogDebug("Exiting ConnectAndMonitorPipes");
            return true;
        }
        catch (OperationCanceledException e)
        {
            logger.LogWarning("Connecting and monitoring pipes timed out: {error}", e.Message);
            throw;
        }
        catch (Exception e)
        {
            logger.LogWarning("Error connecting and monitoring pipes: {error}", e.Message);
            throw;
        }
    }

    /// <summary>
    /// This task sends data from the OutputMessageQueue to the server via a pipe
    /// </summary>
    /// <param name="pipeToServer"></param>
    /// <param name="token"></param>
    /// <exception cref="Exception"></exception>
    private async Task SendMessages(NamedPipeClientStream pipeToServer, CancellationToken token)
    {
        try
        {
            await using StreamWriter sw = new(pipeToServer);
            // The server reads line by line, so each message must be flushed as soon as its line
            // is written.
            sw.AutoFlush = true;

            while (!token.IsCancellationRequested)
            {
                if (OutputMessageQueue.TryDequeue(out string? msg))
                {
                    bool sentSuccessfully = false;
                    // If something goes wrong with the sending, then keep trying until it works
                    do
                    {
                        try
                        {
                            // SerializeObject writes JSON on a single line by default, so the
                            // newline marks the end of exactly one message.
                            await sw.WriteLineAsync(msg);
                            sentSuccessfully = true;
                        }
                        catch (IOException)
                        {
                            logger.LogInformation("Pipe closed or IO error");
                            // Attempt reconnection
                            await pipeToServer.ConnectAsync(1000, token);
                        }
                    }
                    while (sentSuccessfully == false);
                }

                // This will stop the tight loop
                await Task.Delay(10, token);
            }
        }
        catch (OperationCanceledException)
        {
            logger.LogDebug("SendMessages task was canceled");
        }
        catch (Exception e)
        {
            logger.LogWarning("SendMessages encountered an error: {error}", e.Message);
            throw;
        }
    }

    /// <summary>
    /// This task reads lines in from the server and adds those lines to the InputMessageQueue
    /// </summary>
    /// <param name="pipeFromServer"></param>
    /// <param name="token"></param>
    private async Task ReceiveMessages(NamedPipeClientStream pipeFromServer, CancellationToken token)
    {
        try
        {
            if (!pipeFromServer.IsConnected)
            {
                logger.LogInformation("Pipe is not connected");
                return;
            }
            using StreamReader sr = new(pipeFromServer);
            while (!token.IsCancellationRequested && pipeFromServer.IsConnected)
            {
                // This is a blocking call that returns as soon as the server writes data so no need to delay
                try
                {
                    // At end of stream ReadLineAsync returns null, which is queued as an empty
                    // string. The loop then rechecks IsConnected.
                    InputMessageQueue.Enqueue(await sr.ReadLineAsync(token) ?? "");
                }
                catch (IOException)
                {
                    logger.LogInformation("Pipe closed or IO error");
                    return;
                }
                catch (TaskCanceledException)
                {
                    logger.LogDebug("ReceiveMessages task was canceled");
                    return;
                }
            }
        }
        catch (OperationCanceledException)
        {
            logger.LogDebug("ReceiveMessages task was canceled");
        }
        catch (Exception e)
        {
            logger.LogWarning("ReceiveMessages encountered an error: {error}", e.Message);
        }
    }

    /// <summary>
    /// This task moves data from the InputMessageQueue and calls the event delegates
    /// </summary>
    /// <param name="token"></param>
    private async Task MonitorAndDelegate(CancellationToken token)
    {
        try
        {
            while (!token.IsCancellationRequested)
            {
                // If a message was received
                if (InputMessageQueue.TryDequeue(out string? data))
                {
                    try
                    {
                        // Property names are matched case-insensitively by default, so camelCase
                        // JSON binds without the serializer settings. An empty line deserializes to
                        // null and is skipped.
                        PipeData? pipeData = JsonConvert.DeserializeObject<PipeData?>(data);
                        // Messages of any other type are dropped.
                        if (pipeData?.Message == PipeMessage.HighwayResponse)
                        {
                            if (PipeDataReceived is not null)
                            {
                                // Handlers run on this loop's thread, so a slow handler delays every
                                // later message.
                                PipeDataReceived(this, pipeData);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A line that is not JSON, or a handler that throws, loses only this message.
                        logger.LogWarning("MonitorAndDelegate encountered an error: {error}", e.Message);
                    }
                }
                // Add delay so we don't run into a tight loop that eats cpu resources
                await Task.Delay(10, token);
            }
        }
        catch (OperationCanceledException)
        {
            logger.LogDebug("MonitorAndDelegate task was canceled");
        }
        catch (Exception e)
        {
            logger.LogWarning("MonitorAndDelegate encountered an error: {error}", e.Message);
        }
    }
}
