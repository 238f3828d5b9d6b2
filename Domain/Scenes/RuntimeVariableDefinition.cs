/*
 * Defines a named runtime variable: the constructor rejects a blank key, trims it, and fills only
 * the value slot that matches the declared type, leaving the other two null.
 */
using System;

namespace MeldeTro.Domain.Scenes;

public sealed record RuntimeVariableDefinition
{
    public RuntimeVariableDefinition(
        string key,
        RuntimeVariableType type,
        double? numberValue = null,
        string? stringValue = null,
        bool? booleanValue = null,
        string? description = null)
    {
        if (string.IsNullOrWhiteSpace(key))
        {
            throw new ArgumentException("Runtime variable key is required.", nameof(key));
        }

        Key = key.Trim();
        Type = type;
        // Each slot defaults when no value is given: a Number with no numberValue gets 0, a String
        // gets "" (and "  " also trims to ""), and a Boolean gets false. A Number given
        // stringValue "x" drops it.
        NumberValue = type == RuntimeVariableType.Number ? numberValue ?? 0 : null;
        StringValue = type == RuntimeVariableType.String ? stringValue?.Trim() ?? string.Empty : null;
        BooleanValue = type == RuntimeVariableType.Boolean ? booleanValue ?? false : null;
        Description = string.IsNullOrWhiteSpace(description) ? null : description.Trim();
    }

    public string Key { get; }

    public RuntimeVariableType Type { get; }

    public double? NumberValue { get; }

    public string? StringValue { get; }

    public bool? BooleanValue { get; }

    public string? Description { get; }
}
