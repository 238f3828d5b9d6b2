/*
 * Immutable record describing one runtime script: its identity, enabled flag, trigger, target
 * sensor, actions and optional owner node.
 */
using System.Collections.Generic;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Application.Editor;

/// <summary>
/// OwnerNodeId is null unless given; record equality compares Actions through the list's own
/// Equals, not element by element.
/// </summary>
public sealed record RuntimeScriptDocument(string ScriptId, string Name, bool IsEnabled, RuntimeScriptTrigger Trigger, string TargetSensorId, IReadOnlyList<RuntimeScriptActionDocument> Actions, string? OwnerNodeId = null);
