/*
 * A query record with no data, and a response that pairs an availability flag with a read-only
 * list of folders.
 */
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

public sealed record EditorResourcesTreeQueryDto;

public sealed record EditorResourcesTreeResponseDto(
    bool Available,
    IReadOnlyList<EditorResourceFolderDto> Folders);
