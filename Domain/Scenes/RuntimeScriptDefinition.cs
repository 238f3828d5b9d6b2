/*
 * Holds one immutable runtime script definition, checked and normalised once in the constructor.
 * Blank id or name throws; the other strings are trimmed, and blank optional ids become null. A
 * missing action list becomes an empty one.
 */
namespace MeldeTro.Domain.Scenes;

public sealed record RuntimeScriptDefinition
{
    public RuntimeScriptDefinition(
        string scriptId,
        string name,
        bool isEnabled,
        RuntimeScriptTrigger trigger,
        string? targetSensorId = null,
        IReadOnlyList<RuntimeScriptAction>? actions = null,
        string? ownerNodeId = null)
    {
        // Whitespace-only ids are rejected as well as null or empty ones, so the trimmed ScriptId
        // is never empty.
        if (string.IsNullOrWhiteSpace(scriptId))
        {
            throw new ArgumentException("Runtime script id is required.", nameof(scriptId));
        }

        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Runtime script name is required.", nameof(name));
        }

        ScriptId = scriptId.Trim();
        Name = name.Trim();
        IsEnabled = isEnabled;
        Trigger = trigger;
        TargetSensorId = string.IsNullOrWhiteSpace(targetSensorId) ? null : targetSensorId.Trim();
        // ToList copies the list, so later edits to the caller's list don't show here. Record
        // equality compares this list by reference, not by its items.
        Actions = actions?.ToList() ?? [];
        OwnerNodeId = string.IsNullOrWhiteSpace(ownerNodeId) ? null : ownerNodeId.Trim();
    }

    public string ScriptId { get; }
    public string Name { get; }
    public bool IsEnabled { get; }
    public RuntimeScriptTrigger Trigger { get; }
    public string? TargetSensorId { get; }
    public IReadOnlyList<RuntimeScriptAction> Actions { get; }
    public string? OwnerNodeId { get; }
}
