using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

/// <summary>Query to read a project's avatar configuration.</summary>
/// <param name="ProjectId">Project identifier.</param>
public sealed record ProjectAvatarConfigGetQueryDto(string ProjectId);

/// <summary>Response for project avatar configuration read.</summary>
public sealed record ProjectAvatarConfigGetResponseDto(
    string ProjectId,
    AvatarConfigDto Config);

/// <summary>Command to persist a project's avatar configuration.</summary>
public sealed record ProjectAvatarConfigUpdateCommandDto(
    string ProjectId,
    AvatarConfigDto Config);

/// <summary>
/// Project-scoped avatar configuration.
/// </summary>
public sealed record AvatarConfigDto(
    int Version,
    AvatarCharacterDto Character,
    AvatarIdleDto Idle,
    AvatarWelcomeDto Welcome,
    IReadOnlyList<AvatarSectionDto> Sections,
    AvatarInteractionDto? Interaction = null);
