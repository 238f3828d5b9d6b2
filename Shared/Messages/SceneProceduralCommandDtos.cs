/*
 * Immutable records for procedural scene messages: a generate command that targets a project, page
 * and panel with a template, a preview query returning per-node transforms, and a list query
 * returning template metadata; Style defaults to null and Scale to 1.0.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

public sealed record SceneProceduralGenerateCommandDto(
    string ProjectId,
    string PageId,
    string PanelId,
    string TemplateId,
    string? Style = null,
    double Scale = 1.0);

public sealed record SceneProceduralGenerateResponseDto(
    IReadOnlyList<string> NodeIds,
    int Count);

public sealed record SceneProceduralPreviewQueryDto(
    string TemplateId,
    string? Style = null,
    double Scale = 1.0);

/// <summary>
/// One node's name, asset reference, position, Y-axis rotation and per-axis scale.
/// </summary>
public sealed record ProceduralNodeDto(
    string Name,
    string AssetReference,
    double PosX,
    double PosY,
    double PosZ,
    double RotY,
    double ScaleX,
    double ScaleY,
    double ScaleZ);

public sealed record SceneProceduralPreviewResponseDto(
    int Count,
    IReadOnlyList<ProceduralNodeDto> Nodes);

/// <summary>
/// Category defaults to null.
/// </summary>
public sealed record SceneProceduralListQueryDto(
    string? Category = null);

public sealed record ProceduralTemplateInfoDto(
    string Id,
    string DisplayName,
    string Description,
    string Category,
    int EstimatedNodes);
