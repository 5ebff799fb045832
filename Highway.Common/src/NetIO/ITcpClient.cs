/*
 * Declares a socket check against a host and port, with a 4000 ms default timeout.
 */
namespace Highway.Common.NetIO;

public interface ITcpClient
{
	Task<SocketTest> CheckSocket(string host, ushort port, int msTimeout = 4000);
}
