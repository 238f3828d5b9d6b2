/*
 * Carries the type, name and transform for inserting a scene node from the editor.
 */
using MeldeTro.Application.Scenes;

namespace MeldeTro.Application.Editor;

public sealed record SceneNodeInsertDocument(
    string NodeType,
    string Name,
    TransformSnapshot Transform);
