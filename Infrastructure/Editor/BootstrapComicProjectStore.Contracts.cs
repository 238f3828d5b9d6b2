/*
 * Private record shapes for a comic project's manifest and its proximity sensors, nested in the
 * partial store class so that only the class's other parts can use them.
 */
namespace MeldeTro.Infrastructure.Editor;

/// <summary>
/// 生产 Bootstrap 工程存储实现。
/// </summary>
internal static partial class BootstrapComicProjectStore
{
    /// <summary>
    /// The global expressions and avatar config default to null, so a manifest built without them
    /// has neither set.
    /// </summary>
    private sealed record ProjectManifestDto(
        string ProjectId,
        string Name,
        string Author,
        string FormatVersion,
        DateTimeOffset CreatedAtUtc,
        DateTimeOffset UpdatedAtUtc,
        IReadOnlyList<ProjectPageReferenceDto> Pages,
        IReadOnlyList<GlobalCustomExpressionDto>? GlobalCustomExpressions = null,
        MeldeTro.Shared.Messages.AvatarConfigDto? AvatarConfig = null);

    /// <summary>
    /// ScriptId defaults to null when not given.
    /// </summary>
    private sealed record ProximitySensorActionDto(
        string Type,
        string? ScriptId = null);

    /// <summary>
    /// Each sensor carries both Radius and HalfExtents, whatever its ZoneShape.
    /// </summary>
    private sealed record ProximitySensorDto(
        string SensorId,
        string Name,
        bool Enabled,
        string TargetType,
        string TargetNodeId,
        string ZoneShape,
        float Radius,
        Vector3Dto HalfExtents,
        string TriggerMode,
        float HysteresisFactor,
        IReadOnlyList<ProximitySensorActionDto> Actions);
}
