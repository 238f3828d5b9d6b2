/*
 * A response wrapping recent-project entries, and a command carrying one project id.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

public sealed record RecentProjectsResponseDto(
    IReadOnlyList<RecentProjectEntryDto> Entries);

public sealed record ProjectRecentRemoveCommandDto(
    string ProjectId);
