/*
 * Immutable records carry the export messages: a start command with format, size, DPI and optional
 * inline Base64 content, its response, a cancel command, chunked content, and progress and
 * completion events, with the later ones naming a job by its JobId string.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

public sealed record ExportStartCommandDto(
    string ProjectId,
    string ExportFormat,
    string OutputPath,
    int Width,
    int Height,
    int Dpi,
    bool TransparentBackground,
    string? SuggestedFileName = null,
    string? Base64Content = null,
    string? ContentType = null,
    bool SaveToTempDirectory = false);

public sealed record ExportStartResponseDto(
    bool Success,
    string? JobId = null,
    string? OutputPath = null,
    string? Message = null);

public sealed record ExportCancelCommandDto(string? JobId = null);

/// <summary>
/// ChunkIndex and TotalChunks give each Base64 piece's position and the total count, but the record
/// checks neither their range nor their order.
/// </summary>
public sealed record ExportChunkCommandDto(
    string JobId,
    string Base64Chunk,
    int ChunkIndex,
    int TotalChunks);

public sealed record ExportProgressEventDto(
    string JobId,
    string ExportFormat,
    int Percent,
    string Stage,
    string Status);

public sealed record ExportCompletedEventDto(
    string JobId,
    string ExportFormat,
    string Status,
    IReadOnlyList<string> ArtifactPaths);
