/*
 * Declares the single contract callers use for project, page, panel, scene-node, form-slot and
 * asset operations in the editor. Most members address their target through a chain of typed
 * identifiers: ProjectId, then PageId, then PanelId, then a SceneNodeId, SceneNodeGroupId or form
 * slot string. PageId, PanelId and SceneNodeId values come back from calls such as AddPageAsync,
 * AddPanelAsync, InsertNodeAsync and the clone members. Every member except the four optimization
 * members returns a Task and takes a CancellationToken that defaults to none.
 */
using MeldeTro.Application.Assets;
using MeldeTro.Application.Projects;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Application.Editor;

public interface IEditorSessionFacade
{
    /// <summary>
    /// Returns a ProjectDocument, the same type OpenProjectAsync and GetProjectStructureAsync
    /// return, so a new, opened or re-read project reaches the caller in one shape.
    /// </summary>
    Task<ProjectDocument> CreateProjectAsync(
        string projectName,
        string author,
        string destinationDirectory,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a path string rather than a ProjectId, so it is the entry point when no project id is
    /// in hand.
    /// </summary>
    Task<ProjectDocument> OpenProjectAsync(
        string projectPath,
        CancellationToken cancellationToken = default);

    Task<SaveProjectResult> SaveProjectAsync(
        ProjectId projectId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Differs from SaveProjectAsync only by the extra destination directory, and both report
    /// through SaveProjectResult.
    /// </summary>
    Task<SaveProjectResult> SaveProjectAsAsync(
        ProjectId projectId,
        string destinationDirectory,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes no ProjectId, so the recent list does not depend on which project is open, while
    /// RemoveRecentProjectAsync picks an entry by ProjectId rather than by path.
    /// </summary>
    Task<IReadOnlyList<RecentProjectEntry>> GetRecentProjectsAsync(
        CancellationToken cancellationToken = default);

    Task RemoveRecentProjectAsync(
        ProjectId projectId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns a string, unlike RenamePageAsync and RenamePanelAsync, which complete with no value.
    /// </summary>
    Task<string> RenameProjectAsync(
        ProjectId projectId,
        string newName,
        CancellationToken cancellationToken = default);

    Task<ProjectDocument> GetProjectStructureAsync(
        ProjectId projectId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Not scoped to a project: the catalog is filtered by free search text plus collections of
    /// asset type and tag strings.
    /// </summary>
    Task<IReadOnlyList<AssetCatalogItem>> GetAssetsCatalogAsync(
        string searchText,
        IReadOnlyCollection<string> assetTypes,
        IReadOnlyCollection<string> tags,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a collection of node ids, so one inspector document can be requested for a multi-node
    /// selection.
    /// </summary>
    Task<SceneInspectorDocument> GetSceneInspectorAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        IReadOnlyCollection<SceneNodeId> nodeIds,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the selection as a list of ids rather than completing with no value, so the caller
    /// reads the selection the call reports.
    /// </summary>
    Task<IReadOnlyList<SceneNodeId>> SelectNodesAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        IReadOnlyCollection<SceneNodeId> nodeIds,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Groups get their own SceneNodeGroupId type, which the dissolve, rename and object-path
    /// members below use instead of a SceneNodeId.
    /// </summary>
    Task<SceneGroupDocument> CreateSceneGroupAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        string name,
        IReadOnlyCollection<SceneNodeId> nodeIds,
        CancellationToken cancellationToken = default);

    Task DissolveSceneGroupAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeGroupId groupId,
        CancellationToken cancellationToken = default);

    Task RenameSceneGroupAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeGroupId groupId,
        string name,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Uses the same ObjectPath type as UpdateNodeObjectPathAsync, so groups and single nodes carry
    /// paths of one kind.
    /// </summary>
    Task UpdateSceneGroupObjectPathAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeGroupId groupId,
        ObjectPath objectPath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Creation and update take separate document types, and after creation a slot is addressed by
    /// a plain string slotId rather than a typed id.
    /// </summary>
    Task<FormSlotDefinition> AddFormSlotAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        FormSlotCreateDocument document,
        CancellationToken cancellationToken = default);

    Task UpdateFormSlotAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        string slotId,
        FormSlotUpdateDocument document,
        CancellationToken cancellationToken = default);

    Task RemoveFormSlotAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        string slotId,
        CancellationToken cancellationToken = default);

    Task RemoveNodeAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the new node's id; the source nodeId still names the original.
    /// </summary>
    Task<SceneNodeId> CloneNodeAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Swaps the asset behind an existing node while the caller keeps using the same SceneNodeId.
    /// </summary>
    Task ReplaceNodeModelAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        AssetId assetId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// TransformSnapshot is written with its full namespace because MeldeTro.Application.Scenes is
    /// not among this file's using directives.
    /// </summary>
    Task<SceneNodeId> InsertAssetAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        AssetId assetId,
        MeldeTro.Application.Scenes.TransformSnapshot transform,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// This and the two neighbouring insert members all return the new SceneNodeId, differing only
    /// in whether the source is an asset plus transform, a sub-scene document or a node document.
    /// </summary>
    Task<SceneNodeId> InsertSubSceneInstanceAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SubSceneInsertDocument document,
        CancellationToken cancellationToken = default);

    Task<SceneNodeId> InsertNodeAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeInsertDocument document,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes the same TransformSnapshot type that InsertAssetAsync accepts.
    /// </summary>
    Task UpdateNodeTransformAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        MeldeTro.Application.Scenes.TransformSnapshot transform,
        CancellationToken cancellationToken = default);

    Task RenameNodeAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        string name,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The only per-node toggle here that returns a list of ids, so the result can name more nodes
    /// than the one passed in, whereas the visibility, wireframe and physics toggles return
    /// nothing.
    /// </summary>
    Task<IReadOnlyList<SceneNodeId>> UpdateNodeLockAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        bool isLocked,
        CancellationToken cancellationToken = default);

    Task UpdateNodeVisibilityAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        bool isVisible,
        CancellationToken cancellationToken = default);

    Task UpdateNodeWireframeAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        bool isWireframe,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Each Update member from here on takes one node id and a value for one aspect of that node.
    /// </summary>
    Task UpdateNodeMaterialAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        SceneNodeMaterial material,
        CancellationToken cancellationToken = default);

    Task UpdateNodeRalbetixPropsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        RalbetixNodeProps ralbetixProps,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The physics on/off flag is set apart from the PhysicsConfig values that
    /// UpdateNodePhysicsConfigAsync sends.
    /// </summary>
    Task UpdateNodePhysicsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        bool isPhysicsEnabled,
        CancellationToken cancellationToken = default);

    Task UpdateNodePhysicsConfigAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        PhysicsConfig physicsConfig,
        CancellationToken cancellationToken = default);

    Task UpdateNodeHighlightAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        SceneNodeHighlight highlight,
        CancellationToken cancellationToken = default);

    Task UpdateNodeCutawayAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        CutawaySettings cutaway,
        CancellationToken cancellationToken = default);

    Task UpdateNodeObjectPathAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        ObjectPath objectPath,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Sensors, like custom expressions below, are passed as a whole list for the node in one call.
    /// </summary>
    Task UpdateNodeProximitySensorsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        IReadOnlyList<ProximitySensor> sensors,
        CancellationToken cancellationToken = default);

    Task UpdateNodeCustomExpressionsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        IReadOnlyList<CustomExpression> customExpressions,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Global custom expressions are project-scoped, with no page, panel or node, yet use the same
    /// CustomExpression type as the per-node list.
    /// </summary>
    Task<IReadOnlyList<CustomExpression>> GetGlobalCustomExpressionsAsync(
        ProjectId projectId,
        CancellationToken cancellationToken = default);

    Task UpdateGlobalCustomExpressionsAsync(
        ProjectId projectId,
        IReadOnlyList<CustomExpression> customExpressions,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Avatar configuration travels as a raw JSON string in both directions and is scoped only by
    /// ProjectId.
    /// </summary>
    Task<string> GetAvatarConfigJsonAsync(
        ProjectId projectId,
        CancellationToken cancellationToken = default);

    Task UpdateAvatarConfigJsonAsync(
        ProjectId projectId,
        string configJson,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The settings members through UpdateExplorationStarterPointSettingsAsync each take a
    /// dedicated document type for one kind of node.
    /// </summary>
    Task UpdateLightSettingsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        SceneLightSettingsDocument lightSettings,
        CancellationToken cancellationToken = default);

    Task UpdateVirtualCameraSettingsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        SceneVirtualCameraSettingsDocument virtualCameraSettings,
        CancellationToken cancellationToken = default);

    Task UpdateEmitterSettingsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        SceneEmitterSettingsDocument emitterSettings,
        CancellationToken cancellationToken = default);

    Task UpdateWaterSurfaceSettingsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        SceneWaterSurfaceSettingsDocument waterSurfaceSettings,
        CancellationToken cancellationToken = default);

    Task UpdateAudioEmitterSettingsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        SceneAudioEmitterSettingsDocument audioEmitterSettings,
        CancellationToken cancellationToken = default);

    Task UpdateSprite2DSettingsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        SceneSprite2DSettingsDocument sprite2DSettings,
        CancellationToken cancellationToken = default);

    Task UpdateExplorationStarterPointSettingsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        ExplorationStarterPointSettingsDocument starterPointSettings,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Panel-scoped, with no node id, unlike the per-node settings above it.
    /// </summary>
    Task UpdateSceneCompositionAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneCompositionDocument composition,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The pose asset id is nullable, so the signature allows a call that names no pose asset.
    /// </summary>
    Task ApplyPoseAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        AssetId? poseAssetId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The expression is chosen by a string key rather than an AssetId, and its blend weight is 1
    /// when the caller leaves it out.
    /// </summary>
    Task ApplyExpressionAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        string expressionKey,
        float expressionBlendWeight = 1f,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The animation asset id is nullable, and normalized time, repeat count and playing state have
    /// no defaults, so every call must send all three.
    /// </summary>
    Task ApplyAnimationAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        AssetId? animationAssetId,
        float animationNormalizedTime,
        int animationRepeatCount,
        bool isPlaying,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Bone adjustments for the node are sent as one list of documents.
    /// </summary>
    Task UpdatePoseBoneAdjustmentsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        SceneNodeId nodeId,
        IReadOnlyList<PoseBoneAdjustmentDocument> adjustments,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Page-scoped: the layout is chosen by a string key and no panel id is taken.
    /// </summary>
    Task ApplyPageLayoutAsync(
        ProjectId projectId,
        PageId pageId,
        string layoutKey,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the new PageId; ClonePageAsync also returns a new id and takes its source as
    /// sourcePageId.
    /// </summary>
    Task<PageId> AddPageAsync(
        ProjectId projectId,
        string title,
        CancellationToken cancellationToken = default);

    Task RenamePageAsync(
        ProjectId projectId,
        PageId pageId,
        string title,
        CancellationToken cancellationToken = default);

    Task<PageId> ClonePageAsync(
        ProjectId projectId,
        PageId sourcePageId,
        CancellationToken cancellationToken = default);

    Task RemovePageAsync(
        ProjectId projectId,
        PageId pageId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Returns the new PanelId within the given page; ClonePanelAsync does the same with a source
    /// panel.
    /// </summary>
    Task<PanelId> AddPanelAsync(
        ProjectId projectId,
        PageId pageId,
        string title,
        CancellationToken cancellationToken = default);

    Task RenamePanelAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        string title,
        CancellationToken cancellationToken = default);

    Task<PanelId> ClonePanelAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId sourcePanelId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Produces a JSON string of the same type AddPanelFromSceneJsonAsync accepts, which adds it as
    /// a new panel and returns that panel's id.
    /// </summary>
    Task<string> ExportPanelSceneJsonAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        CancellationToken cancellationToken = default);

    Task<PanelId> AddPanelFromSceneJsonAsync(
        ProjectId projectId,
        PageId pageId,
        string sceneJson,
        string title,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes a template name, PNG thumbnail bytes and a global library root directory, and returns
    /// a string, while AddPanelFromScenePackageAsync takes a package path and the same kind of root
    /// directory.
    /// </summary>
    Task<string> ExportPanelScenePackageAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        string templateName,
        byte[] thumbnailPng,
        string globalLibraryRootDirectory,
        CancellationToken cancellationToken = default);

    Task<ScenePackageImportDocument> AddPanelFromScenePackageAsync(
        ProjectId projectId,
        PageId pageId,
        string packagePath,
        string title,
        string globalLibraryRootDirectory,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Bounds are four floats sent together; this signature places no range on them.
    /// </summary>
    Task UpdatePanelBoundsAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        float x,
        float y,
        float width,
        float height,
        CancellationToken cancellationToken = default);

    Task UpdatePanelFramingAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        float zoom,
        float focusX,
        float focusY,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Takes source and target page ids but one PanelId, so the panel is named by the same id on
    /// both pages.
    /// </summary>
    Task MovePanelAsync(
        ProjectId projectId,
        PageId sourcePageId,
        PageId targetPageId,
        PanelId panelId,
        CancellationToken cancellationToken = default);

    Task RemovePanelAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Snapshot bytes, width and height all default to null, so a caller may ask for a thumbnail
    /// with no snapshot, unlike GenerateAssetThumbnailAsync, where the bytes are required.
    /// </summary>
    Task<MeldeTro.Application.Scenes.ThumbnailDescriptor> GeneratePanelThumbnailAsync(
        ProjectId projectId,
        PageId pageId,
        PanelId panelId,
        byte[]? snapshotBytes = null,
        int? snapshotWidth = null,
        int? snapshotHeight = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The category is a free string, and the result is an ImportedAssetDocument, the same type
    /// SavePoseAssetAsync returns.
    /// </summary>
    Task<ImportedAssetDocument> ImportAssetAsync(
        ProjectId projectId,
        string sourceFilePath,
        string importCategory,
        CancellationToken cancellationToken = default);

    Task DeleteAssetAsync(
        ProjectId projectId,
        AssetId assetId,
        CancellationToken cancellationToken = default);

    Task UpdateAssetMetadataAsync(
        ProjectId projectId,
        AssetId assetId,
        AssetMetadataUpdateDocument metadata,
        CancellationToken cancellationToken = default);

    Task<AssetThumbnailDocument> GenerateAssetThumbnailAsync(
        ProjectId projectId,
        AssetId assetId,
        byte[] snapshotBytes,
        int? snapshotWidth = null,
        int? snapshotHeight = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// The optimization members are synchronous, and the cancel and status members take no
    /// arguments, so the active run is tracked by the implementing object rather than passed back
    /// in by the caller.
    /// </summary>
    AssetOptimizationRunDocument StartOptimizeAsset(
        ProjectId projectId,
        AssetId assetId);

    AssetOptimizationRunDocument StartOptimizeProjectAssets(ProjectId projectId);

    AssetOptimizationRunDocument CancelActiveOptimization();

    AssetOptimizationStatusDocument GetOptimizationStatus();

    /// <summary>
    /// existingAssetId defaults to null, letting one signature serve both a first save and a save
    /// against an asset that already exists.
    /// </summary>
    Task<ImportedAssetDocument> SavePoseAssetAsync(
        ProjectId projectId,
        string displayName,
        string poseJson,
        AssetId? existingAssetId = null,
        CancellationToken cancellationToken = default);
}
