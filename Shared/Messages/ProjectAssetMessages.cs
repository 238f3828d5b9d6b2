using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

/// <summary>
/// Record equality compares the Templates list by reference, not by its items.
/// </summary>
public sealed record SceneProceduralListResponseDto(IReadOnlyList<ProceduralTemplateInfoDto> Templates);

/// <summary>
/// Both values default to null, so a caller may send this command with neither set.
/// </summary>
public sealed record ProjectCreateDirectCommandDto(string? Name = null, string? DestinationDirectory = null);

public sealed record ProjectRenameCommandDto(string ProjectId, string NewName);

public sealed record ProjectRenameResponseDto(string ProjectId, string Name);

public sealed record AssetBinaryReadQueryDto(string ProjectId, string AssetId, string? PreferredRelativePath = null);

/// <summary>
/// Binary content travels as a Base64 string, and Message defaults to null when omitted.
/// </summary>
public sealed record AssetBinaryReadResponseDto(bool Success, string Base64Content, string ContentType, string FileName, string? Message = null);

public sealed record AssetDeleteCommandDto(string ProjectId, string AssetId);

/// <summary>
/// SpriteSheet is the only optional member and defaults to null.
/// </summary>
public sealed record AssetMetadataUpdateCommandDto(
    string ProjectId, 
    string AssetId, 
    string DisplayName, 
    string LibraryType, 
    string SourceName, 
    bool IsValidated,
    SpriteSheetMetadataDto? SpriteSheet = null);
