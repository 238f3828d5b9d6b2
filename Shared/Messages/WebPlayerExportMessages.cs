namespace MeldeTro.Shared.Messages;

/// <summary>
/// One extracted project asset (image or video) to embed into the static web player bundle.
/// <para>
/// <b>AssetId</b> is the stable relative path identifier.
/// </para>
/// <para>
/// <b>FileName</b> is the filename used by the player (e.g.
/// <c>"panel_cover.jpg"</c>).
/// </para>
/// </summary>
public sealed record WebPlayerExportAssetDto(
    string AssetId,
    string FileName);
