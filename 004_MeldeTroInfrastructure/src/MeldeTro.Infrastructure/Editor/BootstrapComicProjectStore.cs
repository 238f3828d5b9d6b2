namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    private static SceneDocumentDto CreateDefaultSceneDocument(PagePanelDto panelDocument)
    {
        return new SceneDocumentDto(
            Id: panelDocument.SceneId,
            Name: panelDocument.Title,
            Camera: new CameraDto(
                Transform: new TransformDto(
                    Position: new Vector3Dto(0, 1.5f, 5),
                    Rotation: new QuaternionDto(0, 0, 0, 1),
                    Scale: new Vector3Dto(1, 1, 1)),
                FieldOfView: 50f,
                NearClip: 0.1f,
                FarClip: 1000f),
            Composition: new SceneCompositionDto(
                CameraDistanceM: 1f,
                CameraHeightM: 0f,
                PrimaryFocusHeightM: 1.6f,
                PrimaryTargetHeightM: 5.4f,
                FieldOfView: 50f,
                ProjectionMode: "Perspective",
                ShotType: "Cover",
                HeroTarget: null,
                AnchorTarget: null,
                OrthographicSize: 0.28f,
                InteractionEnabled: true,
                MediaMode: "Static",
                VideoCurrentTimeS: null,
                VideoStartSec: null,
                VideoEndSec: null,
                BackgroundPositionMode: "None",
                InteractionTarget: null,
                MotionDistanceM: 2.5f,
                MotionDurationS: 1.4f,
                Array.Empty<ScenePathKeyframeDto>(),
                new SceneTimelineDto(
                    DurationS: 6f,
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
            Objects: Array.Empty<string>(),
            null,
            null);
    }
}
