/*
 * Example-project records: a list response whose entries hold an id, a name and a root directory,
 * and a command holding a single project path.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

public sealed record ExampleProjectEntryDto(
    string ProjectId,
    string Name,
    string RootDirectory);

public sealed record ProjectExamplesListResponseDto(
    bool Success,
    IReadOnlyList<ExampleProjectEntryDto> Entries,
    string? ExamplesFolderPath = null);

public sealed record ProjectExampleOpenCommandDto(
    string ProjectPath);
