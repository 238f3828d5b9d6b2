/*
 * Declares a private nested record holding a scene timeline's optional duration, clip list and
 * optional editor pixels-per-second value.
 */
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Extensions.Logging;
using MeldeTro.Application.Editor;
using MeldeTro.Shared.Messages;

namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    /// <summary>
    /// Callers must pass DurationSeconds, even as null, but may omit EditorPixelsPerSecond, which
    /// then defaults to null.
    /// </summary>
    private sealed record SceneTimelineDto(
        float? DurationSeconds,
        IReadOnlyList<SceneTimelineClipDto> Clips,
        float? EditorPixelsPerSecond = null);
}
