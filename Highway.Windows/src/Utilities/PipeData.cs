namespace Highway.Windows.Utilities;

/// <summary>
/// Class that is used to communicate with the server
/// </summary>
/// <param name="Message"></param>
/// <param name="ClientId"></param>
/// <param name="Modifier1"></param>
/// <param name="Modifier2"></param>
/// <param name="Modifier3"></param>
public record PipeData(PipeMessage Message, string ClientId, string Modifier1 = "", string Modifier2 = "", string Modifier3 = "")
{
    /// <summary>
    /// Used when requests and responses are logged.
    /// </summary>
    public override string ToString() => $"{{ Message: {Message}, ClientId: {ClientId}, Modifier1: {Modifier1}, Modifier2: {Modifier2}, Modifier3: {Modifier3} }}";
}

/// <summary>
/// Enum used to tell their server what commands to execute
/// </summary>
public enum PipeMessage
{
    /// <summary>
    /// These numbers are the values sent over the pipe, so changing them changes the protocol.
    /// </summary>
    HighwayRequest = 9,
    HighwayResponse = 10
}
