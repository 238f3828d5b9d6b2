/*
 * Immutable records describe an export: the request names project, format, output path and render
 * settings; progress updates and the final result share a job identifier, the result listing
 * produced artifacts and diagnostics.
 */
using MeldeTro.Domain.Common.Identifiers;

namespace MeldeTro.Application.Exporting;

public sealed record ExportRenderOptions(int Width, int Height, int Dpi, bool TransparentBackground);

public sealed record ExportRequest(ProjectId ProjectId, ExportFormat Format, string OutputPath, ExportRenderOptions RenderOptions);

public sealed record ExportArtifact(string DisplayName, string FilePath, string MimeType);

/// <summary>
/// Severity is carried as plain text, not an enumeration.
/// </summary>
public sealed record ExportDiagnostic(string Code, string Message, string Severity);

public sealed record ExportProgress(Guid JobId, ExportJobStatus Status, int Percent, string Stage);

public sealed record ExportResult(
    Guid JobId,
    ExportFormat Format,
    ExportJobStatus Status,
    IReadOnlyList<ExportArtifact> Artifacts,
    IReadOnlyList<ExportDiagnostic> Diagnostics);
