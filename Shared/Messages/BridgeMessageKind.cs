/*
 * Enumerates the five message kinds and the two bridge endpoints.
 */
namespace MeldeTro.Shared.Messages;

public enum BridgeMessageKind
{
    Command,
    Event,
    Query,
    Response,
    Error,
}

public enum BridgeEndpoint
{
    Host,
    Web,
}
