using System.Diagnostics.CodeAnalysis;
using System.IO.Compression;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using MeldeTro.Application.Diagnostics;
using MeldeTro.Application.Editor;
using MeldeTro.Application.Backend;
using MeldeTro.Application.Integration;
using MeldeTro.Application.Localization;
using MeldeTro.Domain;
using MeldeTro.Shared;
using MeldeTro.Shared.Messages;


namespace MeldeTro.Infrastructure.Editor;internal static partial class BootstrapComicProjectStore
{
    private sealed partial record SceneTimelineClipDto
    {
        public float?  CameraFollowSmoothing { get; init; }
        public Vector3Dto?  CameraFollowOffset { get; init; }

        public string ChoiceTitle { get; init; } = string.Empty;
        public IReadOnlyList<InteractiveChoiceOptionDto> ChoiceOptions { get; init; } = [];
        public InteractiveChoiceStyleDto ChoiceStyle { get; init; } = InteractiveChoiceStyleDto.BookRules with { };
        public string ChoiceInputMode { get; init; } = nameof(InteractiveChoiceInputModeDto.SingleSelect);
        public string ChoiceTextInputPlaceholder { get; init; } = string.Empty;
        public string ChoiceTextInputValidationExpression { get; init; } = string.Empty;
        public string ChoiceTextInputResultVariableKey { get; init; } = string.Empty;
        public string ChoiceTextInputSubmitLabel { get; init; } = string.Empty;
        public string ScriptId { get; init; } = string.Empty;
        public string ScriptEventMode { get; init; } = nameof(SceneTimelineScriptEventModeDto.Silent);
        public string VideoAssetId { get; init; } = string.Empty;
        public bool? VideoLoop { get; init; }
        public bool? VideoMuted { get; init; }
        public float? VisibilityOpacityStart { get; init; }
        public float? VisibilityOpacityEnd { get; init; }
        public bool? VisibilityPersistent { get; init; }

        public string SpriteAnimationName { get; init; } = string.Empty;
        public bool? SpriteFlipX { get; init; }
        public bool? SpriteAutoFlipByDirection { get; init; }
        public string SpriteStateName { get; init; } = string.Empty;
        public string SpriteFacingPolicy { get; init; } = nameof(SpriteAnchorFacingPolicyDto.LastPathDirection);
        public string CapturedPoseId { get; init; } = string.Empty;
        public IReadOnlyList<PoseBoneRotationDto> CapturedPoseBoneRotations { get; init; } = [];
        public IReadOnlyList<PoseBlendshapeWeightDto> CapturedPoseBlendshapeWeights { get; init; } = [];
        public float? ExpressionIntensity { get; init; }
        public float? ExpressionTransitionSeconds { get; init; }
        public IReadOnlyList<FacialKeyframeDto> FacialKeyframes { get; init; } = [];
        public IReadOnlyList<CameraRigShotDto> CameraRigShots { get; init; } = [];
        public string CameraRigPlaybackMode { get; init; } = nameof(CameraRigPlaybackModeDto.Cut);
        public float? CameraRigCrossfadeSeconds { get; init; }
        public string BeatGroupId { get; init; } = string.Empty;
    }
}
