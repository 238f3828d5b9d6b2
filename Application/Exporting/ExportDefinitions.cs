/*
 * Defines the export contract: an IExportProvider runs one export for the format it reports, while
 * IExportService lists supported formats, starts jobs, and hands back progress and results keyed
 * by a job's Guid.
 */
namespace MeldeTro.Application.Exporting;

public enum ExportFormat
{
    Pdf,
    Png,
    Jpg,
    Webp,
    Cbz,
    Mp4,
    Gif,
    WebPlayer
}

public enum ExportJobStatus
{
    Pending,
    Running,
    Completed,
    Failed,
    Canceled
}

/// <summary>
/// JobId is the Guid to pass to GetProgressAsync and GetResultAsync.
/// </summary>
public interface IExportJob
{
    Guid JobId { get; }

    ExportFormat Format { get; }

    ExportJobStatus Status { get; }
}

public interface IExportProvider
{
    ExportFormat Format { get; }

    Task<ExportResult> ExportAsync(
        ExportRequest request,
        CancellationToken cancellationToken = default);
}

public interface IExportService
{
    Task<IReadOnlyList<ExportFormat>> GetSupportedFormatsAsync(
        CancellationToken cancellationToken = default);

    Task<IExportJob> StartAsync(
        ExportRequest request,
        CancellationToken cancellationToken = default);

    Task<ExportProgress> GetProgressAsync(
        Guid jobId,
        CancellationToken cancellationToken = default);

    Task<ExportResult> GetResultAsync(
        Guid jobId,
        CancellationToken cancellationToken = default);
}
