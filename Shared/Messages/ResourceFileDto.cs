namespace MeldeTro.Shared.Messages;

/// <summary>A resource file with its folder-relative path.</summary>
public sealed record EditorResourceFileDto(string Name, string RelativePath);
