/*
 * Defines snake_case error code strings as constants, spelled unlike the dotted error names in
 * BridgeMessageNames.
 */
namespace MeldeTro.Shared.Messages;

public static class BridgeErrorCodes
{
    public const string ValidationError = "validation_error";
    public const string AssetNotFound = "asset_not_found";
    public const string ExportFailed = "export_failed";
    public const string UnsupportedProtocolVersion = "unsupported_protocol_version";
}
