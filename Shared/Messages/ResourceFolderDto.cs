using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

/// <summary>Nested resource tree with its files and subfolders.</summary>
public sealed record EditorResourceFolderDto(
    string Name,
    string RelativePath,
    IReadOnlyList<EditorResourceFileDto> Files,
    IReadOnlyList<EditorResourceFolderDto> Subfolders);
