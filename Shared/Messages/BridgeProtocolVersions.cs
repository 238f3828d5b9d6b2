/*
 * Holds bridge protocol version strings; only V1, with value 1.0, is defined.
 */
namespace MeldeTro.Shared.Messages;

public static class BridgeProtocolVersions
{
    public const string V1 = "1.0";
}
