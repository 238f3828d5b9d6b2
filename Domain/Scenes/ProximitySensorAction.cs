/*
 * Immutable entry in a sensor's action list. A blank script id is stored as null, and other ids
 * are trimmed.
 */
namespace MeldeTro.Domain.Scenes;

public sealed record ProximitySensorAction
{
    public ProximitySensorAction(ProximityActionType type, string? scriptId = null)
    {
        Type = type;
        ScriptId = string.IsNullOrWhiteSpace(scriptId) ? null : scriptId.Trim();
    }

    public ProximityActionType Type { get; }
    public string? ScriptId { get; }
}
