/*
 * Builds the starting scene document for a page panel. Only the panel's scene id, title and
 * reusable-template settings are copied in; every other value is fixed: a default camera, default
 * composition values, a six-second timeline with no clips, no nodes and no selection.
 */
namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    /// <summary>
    /// Reads only SceneId, Title, IsReusableTemplate and ReusableTemplateName from the panel, so
    /// two panels that agree on those four get equal default documents.
    /// </summary>
    private static SceneDocumentDto CreateDefaultSceneDocument(PagePanelDto panelDocument)
    {
        // The camera rotation (0, 0, 0, 1) is the identity quaternion, so it keeps its base
        // orientation from (0, 1.5, 5). A null IsReusableTemplate is stored as false. The unnamed
        // null arguments are filled positionally.
        return new SceneDocumentDto(
            SceneId: panelDocument.SceneId,
            DisplayName: panelDocument.Title,
            Camera: new CameraDto(
                Transform: new TransformDto(
                    Position: new Vector3Dto(0, 1.5f, 5),
                    Rotation: new QuaternionDto(0, 0, 0, 1),
                    Scale: new Vector3Dto(1, 1, 1)),
                FieldOfView: 50f,
                NearClipPlane: 0.1f,
                FarClipPlane: 1000f),
            Composition: new SceneCompositionDto(
                Zoom: 1f,
                Rotation: 0f,
                Height: 1.6f,
                Distance: 5.4f,
                Perspective: 50f,
                ProjectionMode: "Perspective",
                BackgroundFitMode: "Cover",
                BackgroundAssetId: null,
                BackgroundMusicAssetId: null,
                BackgroundMusicVolume: 0.28f,
                BackgroundMusicLoop: true,
                PresentationMode: "Static",
                TargetX: null,
                TargetY: null,
                TargetZ: null,
                MotionPreset: "None",
                MotionTargetNodeId: null,
                MotionDurationSeconds: 2.5f,
                PathTransitionSeconds: 1.4f,
                Array.Empty<ScenePathKeyframeDto>(),
                new SceneTimelineDto(
                    DurationSeconds: 6f,
                    Clips: Array.Empty<SceneTimelineClipDto>(),
                    null),
                null,
                null,
                panelDocument.IsReusableTemplate ?? false,
                panelDocument.ReusableTemplateName,
                null,
                null,
                null,
                null,
                null),
            Nodes: Array.Empty<SceneNodeDto>(),
            SelectedNodeIds: Array.Empty<string>(),
            null,
            null);
    }
}
