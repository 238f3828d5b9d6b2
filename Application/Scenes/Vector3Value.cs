namespace MeldeTro.Application.Scenes;

/// <summary>
/// Three-dimensional position or translation offset.
/// </summary>
/// <param name="X">Horizontal position.</param>
/// <param name="Y">Vertical position.</param>
/// <param name="Z">Depth position.</param>
public sealed record Vector3Value(float X, float Y, float Z);
