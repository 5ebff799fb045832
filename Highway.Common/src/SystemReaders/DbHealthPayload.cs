/*
 * Immutable records: a health payload that wraps one DrawBridge check's URL and name.
 */
namespace Highway.Common.SystemReaders;

public record DbHealthPayload(DrawBridgeHealthCheck DrawBridge);

public record DrawBridgeHealthCheck(string Url, string Name);
