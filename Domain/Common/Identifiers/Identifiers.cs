/*
 * Typed wrappers around Guid keep project, page, panel, scene, node, group, asset, pose and
 * expression IDs from being mixed up at compile time. Each one has New for a fresh random Guid and
 * a ToString that prints only the Guid.
 */
namespace MeldeTro.Domain.Common.Identifiers;

/// <summary>
/// default(ProjectId) wraps Guid.Empty, and equality compares Value, so two wrappers of the same
/// Guid are equal.
/// </summary>
public readonly record struct ProjectId(Guid Value)
{
    public static ProjectId New() => new(Guid.NewGuid());
    /// <summary>
    /// Replaces the record's generated text, which would include the type and property name, so the
    /// bare Guid string can be written to JSON and read back with Guid.Parse.
    /// </summary>
    public override string ToString() => Value.ToString();
}

public readonly record struct PageId(Guid Value)
{
    public static PageId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

public readonly record struct PanelId(Guid Value)
{
    public static PanelId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

public readonly record struct SceneId(Guid Value)
{
    public static SceneId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

public readonly record struct SceneNodeId(Guid Value)
{
    public static SceneNodeId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

public readonly record struct SceneNodeGroupId(Guid Value)
{
    public static SceneNodeGroupId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

public readonly record struct AssetId(Guid Value)
{
    public static AssetId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

public readonly record struct PoseId(Guid Value)
{
    public static PoseId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}

public readonly record struct ExpressionId(Guid Value)
{
    public static ExpressionId New() => new(Guid.NewGuid());
    public override string ToString() => Value.ToString();
}
