namespace MeldeTro.Domain.Scenes;

/// <summary>
/// Stores named morph-target weights for designer-defined expressions.
/// </summary>
public sealed record CustomExpression
{
    /// <summary>
    /// Creates a custom expression from morph-target weights.
    /// </summary>
    /// <param name="name">Non-empty expression name.</param>
    /// <param name="morphTargetWeights">Morph-target weights; an empty dictionary is supplied when null.</param>
    public CustomExpression(string name, IReadOnlyDictionary<string, float> morphTargetWeights)
    {
        // The name is checked before trimming, so a stored Name is never empty.
        if (string.IsNullOrWhiteSpace(name))
        {
            throw new ArgumentException("Custom expression name is required.", nameof(name));
        }

        Name = name.Trim();
        // A null argument becomes an empty dictionary, so MorphTargetWeights is never null. A
        // supplied dictionary is stored without a copy, and record equality compares it by
        // reference.
        MorphTargetWeights = morphTargetWeights ?? new Dictionary<string, float>();
    }

    /// <summary>
    /// Gets the unique display and lookup name for the expression.
    /// </summary>
    public string Name { get; }

    /// <summary>
    /// Gets the mapping of morph-target names to blend weights.
    /// </summary>
    public IReadOnlyDictionary<string, float> MorphTargetWeights { get; }
}
