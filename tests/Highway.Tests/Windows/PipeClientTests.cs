using System.IO.Pipes;
using System.Reflection;
using Highway.Windows.Utilities;
using Microsoft.Extensions.Logging.Abstractions;

namespace Highway.Tests.Windows;

/// <summary>
/// The test runs the MapleLeaf end of both pipes itself. The pipe names are fixed, so every pipe
/// test stays in this one class.
/// </summary>
public class PipeClientTests
{
    // Longer than the client's own 4 s defaults: under the load of the whole suite the client's
    // connect task can start late. The outer waits keep a hang from blocking the suite.
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(15);

    [Fact]
    public async Task SendsTheRequestAndGetsOnlyTheServersHighwayResponseBack()
    {
        await using var toServer = new NamedPipeServerStream("PipeToMapleLeafServer", PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        await using var fromServer = new NamedPipeServerStream("PipeFromMapleLeafServer", PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
        var connected = Task.WhenAll(toServer.WaitForConnectionAsync(), fromServer.WaitForConnectionAsync());
        await using var client = new PipeClient(NullLogger<PipeClient>.Instance);
        var delivered = new List<PipeData>();
        client.PipeDataReceived += (_, data) => delivered.Add(data);

        await client.StartAsync(10000).WaitAsync(Timeout);
        await connected.WaitAsync(Timeout);
        Assert.True(client.IsConnected);

        using var reader = new StreamReader(toServer);
        await using var writer = new StreamWriter(fromServer) { AutoFlush = true };
        var response = client.SendMessageAsync(PipeMessage.HighwayRequest, [PipeMessage.HighwayResponse], 10000);
        var request = await reader.ReadLineAsync().WaitAsync(Timeout);
        // A line that is not JSON is skipped, a request echoed back is not a response and is never
        // delivered; property names bind whether camelCase or not.
        await writer.WriteLineAsync("not json");
        await writer.WriteLineAsync("""{"message":9,"clientId":"maple","modifier1":"echo"}""");
        await writer.WriteLineAsync("""{"Message":10,"ClientId":"maple","Modifier1":"127.0.0.1","Modifier2":"8080","Modifier3":""}""");

        Assert.Equal("""{"message":9,"clientId":"highway","modifier1":"","modifier2":"","modifier3":""}""", request);
        Assert.Equal(new PipeData(PipeMessage.HighwayResponse, "maple", "127.0.0.1", "8080"), await response.WaitAsync(Timeout));
        Assert.Equal([new PipeData(PipeMessage.HighwayResponse, "maple", "127.0.0.1", "8080")], delivered);
        Assert.True(await client.StopAsync().WaitAsync(Timeout));
    }

    [Fact]
    public async Task AClientStoppedAndDisposedAfterTheServerHungUpStartsAgain()
    {
        var client = new PipeClient(NullLogger<PipeClient>.Instance);
        for (var run = 0; run < 2; run++)
        {
            await using var toServer = new NamedPipeServerStream("PipeToMapleLeafServer", PipeDirection.In, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            await using var fromServer = new NamedPipeServerStream("PipeFromMapleLeafServer", PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            var connected = Task.WhenAll(toServer.WaitForConnectionAsync(), fromServer.WaitForConnectionAsync());
            await client.StartAsync(10000).WaitAsync(Timeout);
            await connected.WaitAsync(Timeout);
            // Where a server hangs up, the receive loop ends and closes this pipe (Windows); here the
            // test closes it, as the pipe's state on this system does not show the hang-up.
            ((IDisposable)typeof(PipeClient).GetProperty("PipeFromServer", BindingFlags.NonPublic | BindingFlags.Instance)!.GetValue(client)!).Dispose();
            Assert.True(await client.StopAsync().WaitAsync(Timeout));
            await client.DisposeAsync();
        }
    }
}
