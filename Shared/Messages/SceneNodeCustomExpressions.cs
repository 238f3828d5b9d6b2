/*
 * Message records for custom expressions, each a name with weights keyed by morph target name. A
 * project-id query returns the project-wide list, and update commands carry lists for one project
 * or for one node.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

public sealed record CustomExpressionDto(
    string                       Name,
    IReadOnlyDictionary<string, float> MorphTargetWeights);

/// <summary>
/// The node is located by its project, page, panel and node ids together.
/// </summary>
public sealed record SceneNodeCustomExpressionsUpdateCommandDto(
    string                      ProjectId,
    string                      PageId,
    string                      PanelId,
    string                      NodeId,
    IReadOnlyList<CustomExpressionDto> CustomExpressions);

public sealed record ProjectGlobalCustomExpressionsGetQueryDto(
    string ProjectId);

public sealed record ProjectGlobalCustomExpressionsGetResponseDto(
    string                      ProjectId,
    IReadOnlyList<CustomExpressionDto> CustomExpressions);

public sealed record ProjectGlobalCustomExpressionsUpdateCommandDto(
    string                      ProjectId,
    IReadOnlyList<CustomExpressionDto> CustomExpressions);
