/*
 * Immutable placement of one asset, with rotation about Y only and per-axis scale defaulting to 1.
 */
namespace MeldeTro.McpSceneArchitect.Procedural;

public sealed record ProceduralNode(
    string Name,
    string AssetReference,
    double PosX,
    double PosY,
    double PosZ,
    double RotY = 0,
    double ScaleX = 1,
    double ScaleY = 1,
    double ScaleZ = 1);
