/*
 * Describes one bridge message as an init-only record, with required id, protocol version,
 * endpoints, kind, name and timestamp, plus an optional correlation id, JSON payload and string
 * metadata.
 */
using System.Text.Json.Nodes;

namespace MeldeTro.Shared.Messages;

public sealed record BridgeMessageEnvelope
{
    public required string MessageId { get; init; }

    public string? CorrelationId { get; init; }

    public required string ProtocolVersion { get; init; }

    public required BridgeEndpoint Source { get; init; }

    public required BridgeEndpoint Target { get; init; }

    public required BridgeMessageKind Kind { get; init; }

    public required string Name { get; init; }

    public required DateTimeOffset TimestampUtc { get; init; }

    public JsonNode? Payload { get; init; }

    public IReadOnlyDictionary<string, string>? Meta { get; init; }
}
