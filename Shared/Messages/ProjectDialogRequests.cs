namespace MeldeTro.Shared.Messages;

/// <summary>
/// Command: open native folder picker for selecting an existing project root.
/// </summary>
public sealed record ProjectOpenDialogCommandDto(
    string? InitialPath = null);

public sealed record ProjectOpenDialogResponseDto(
    bool Success,
    string? SelectedPath,
    string? Message = null);

/// <summary>
/// Command: open native folder picker for a target parent where a project will be created.
/// </summary>
public sealed record ProjectCreateDialogCommandDto(
    string? SuggestedProjectName = null);

/// <summary>
/// Fields after ProjectPath default to null or zero, so a failure reply can be built from Success,
/// ProjectPath and Message alone.
/// </summary>
public sealed record ProjectCreateDialogResponseDto(
    bool Success,
    string? ProjectPath,
    string? Message = null,
    string? ProjectId = null,
    string? ProjectName = null,
    int PageCount = 0,
    int PanelCount = 0,
    string? FormatVersion = null);
