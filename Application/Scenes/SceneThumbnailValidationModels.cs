using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Application.Scenes;

/// <summary>
/// Represents thumbnail descriptor.
/// </summary>
/// <param name="PanelId">The panel id.</param>
/// <param name="RelativePath">The relative path.</param>
/// <param name="Width">The width.</param>
/// <param name="Height">The height.</param>
/// <param name="GeneratedAtUtc">The generated at utc.</param>
public sealed record ThumbnailDescriptor(
    PanelId PanelId,
    string RelativePath,
    int Width,
    int Height,
    DateTimeOffset GeneratedAtUtc);

/// <summary>
/// Represents scene validation issue.
/// </summary>
/// <param name="Code">The code.</param>
/// <param name="Message">The message.</param>
/// <param name="Severity">The severity.</param>
/// <param name="NodeId">The node id.</param>
public sealed record SceneValidationIssue(
    string Code,
    string Message,
    string Severity,
    SceneNodeId? NodeId = null);

/// <summary>
/// Represents scene validation report.
/// </summary>
/// <param name="IsValid">The is valid.</param>
/// <param name="Issues">The issues.</param>
public sealed record SceneValidationReport(
    bool IsValid,
    IReadOnlyList<SceneValidationIssue> Issues);
