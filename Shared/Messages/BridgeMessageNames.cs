/*
 * Defines the string names that identify bridge messages as compile-time constants, with dotted,
 * mostly lower-case values grouped by a first segment such as project, page, scene, asset, global,
 * tts or export. Most names come in pairs where the second value appends .response to the first; a
 * few, such as project.opened, scene.changed and export.progress, stand alone. The class has no
 * state or methods, so nothing depends on call order; only the exact text of each value matters.
 */
namespace MeldeTro.Shared.Messages;

/// <summary>
/// Because these are const fields, each value is copied into every assembly that uses it at compile
/// time; after changing a value, rebuild all such assemblies, or they keep comparing against the
/// old text. Renaming an identifier leaves its value unchanged.
/// </summary>
public static class BridgeMessageNames
{
    /// <summary>
    /// The first segments web and host are the BridgeEndpoint member names in lower case; unlike
    /// most names below, neither is declared with a .response partner.
    /// </summary>
    public const string WebReady = "web.ready";
    public const string HostReady = "host.ready";
    /// <summary>
    /// Each ...Response constant in this class holds its partner's exact value followed by
    /// .response, e.g. project.recent.list becomes project.recent.list.response; a new pair that
    /// keeps this rule stays consistent with every existing one.
    /// </summary>
    public const string ProjectRecentList = "project.recent.list";
    public const string ProjectRecentListResponse = "project.recent.list.response";
    public const string ProjectRecentRemove = "project.recent.remove";
    public const string ProjectRecentRemoveResponse = "project.recent.remove.response";
    public const string ProjectOpenDialog = "project.open.dialog";
    public const string ProjectOpenDialogResponse = "project.open.dialog.response";
    public const string ProjectCreateDialog = "project.create.dialog";
    public const string ProjectCreateDialogResponse = "project.create.dialog.response";
    public const string ProjectExamplesList = "project.examples.list";
    public const string ProjectExamplesListResponse = "project.examples.list.response";
    public const string ProjectExampleOpen = "project.example.open";
    public const string ProjectExampleOpenResponse = "project.example.open.response";
    public const string AppUiZoomSet = "app.ui.zoom.set";
    public const string AppUiZoomSetResponse = "app.ui.zoom.set.response";
    public const string ExportDirectoryPick = "export.directory.pick";
    public const string ExportDirectoryPickResponse = "export.directory.pick.response";
    public const string ExportFileSave = "export.file.save";
    public const string ExportFileSaveResponse = "export.file.save.response";
    public const string ExportFileWrite = "export.file.write";
    public const string ExportFileWriteResponse = "export.file.write.response";
    public const string ScreensaverVideoSave = "screensaver.video.save";
    public const string ScreensaverVideoSaveResponse = "screensaver.video.save.response";

    /// <summary>
    /// project.open is a prefix of project.open.response, project.opened and project.open.dialog,
    /// so only a whole-string comparison tells these four apart; project.opened is declared without
    /// a .response partner.
    /// </summary>
    public const string ProjectOpen = "project.open";
    public const string ProjectOpenResponse = "project.open.response";
    public const string ProjectOpened = "project.opened";

    /// <summary>
    /// Same shape as the project.open group: a request, its .response value, and the past-tense
    /// project.saved, which has no partner.
    /// </summary>
    public const string ProjectSave = "project.save";
    public const string ProjectSaveResponse = "project.save.response";
    public const string ProjectSaved = "project.saved";

    /// <summary>
    /// Every rename name keeps its own prefix, project.rename, project.page.rename,
    /// page.panel.rename, scene.group.rename and scene.node.rename, so only a check on the trailing
    /// rename segment catches all of them.
    /// </summary>
    public const string ProjectRename = "project.rename";
    public const string ProjectRenameResponse = "project.rename.response";

    /// <summary>
    /// The project.page names sit under project, while the layout and panel names below start with
    /// page; a check for the prefix page. does not match project.page.add.
    /// </summary>
    public const string ProjectPageAdd = "project.page.add";
    public const string ProjectPageAddResponse = "project.page.add.response";

    public const string ProjectPageRemove = "project.page.remove";
    public const string ProjectPageRemoveResponse = "project.page.remove.response";

    public const string ProjectPageClone = "project.page.clone";
    public const string ProjectPageCloneResponse = "project.page.clone.response";

    public const string ProjectPageRename = "project.page.rename";
    public const string ProjectPageRenameResponse = "project.page.rename.response";

    public const string PageLayoutApply = "page.layout.apply";
    public const string PageLayoutApplyResponse = "page.layout.apply.response";

    public const string PagePanelAdd = "page.panel.add";
    public const string PagePanelAddResponse = "page.panel.add.response";

    public const string PagePanelRename = "page.panel.rename";
    public const string PagePanelRenameResponse = "page.panel.rename.response";

    public const string PagePanelRemove = "page.panel.remove";
    public const string PagePanelRemoveResponse = "page.panel.remove.response";

    public const string PagePanelClone = "page.panel.clone";
    public const string PagePanelCloneResponse = "page.panel.clone.response";

    public const string PagePanelMove = "page.panel.move";
    public const string PagePanelMoveResponse = "page.panel.move.response";

    /// <summary>
    /// bounds and framing add a segment before update, so page.panel.bounds.update and
    /// page.panel.framing.update both end with .update but not with panel.update.
    /// </summary>
    public const string PagePanelBoundsUpdate = "page.panel.bounds.update";
    public const string PagePanelBoundsUpdateResponse = "page.panel.bounds.update.response";

    public const string PagePanelFramingUpdate = "page.panel.framing.update";
    public const string PagePanelFramingUpdateResponse = "page.panel.framing.update.response";

    /// <summary>
    /// page.panel.thumbnail.generate, asset.thumbnail.generate and the standalone
    /// thumbnail.generated further down are three separate values; the last ends in generated and
    /// has no partner.
    /// </summary>
    public const string PagePanelThumbnailGenerate = "page.panel.thumbnail.generate";
    public const string PagePanelThumbnailGenerateResponse = "page.panel.thumbnail.generate.response";

    /// <summary>
    /// scene.selection.changed shares the scene prefix with scene.node.select but not the node
    /// segment, so a prefix check on scene.node. does not catch it; it has no .response partner.
    /// </summary>
    public const string SceneNodeSelect = "scene.node.select";
    public const string SceneNodeSelectResponse = "scene.node.select.response";
    public const string SceneSelectionChanged = "scene.selection.changed";

    public const string SceneNodeRemove = "scene.node.remove";
    public const string SceneNodeRemoveResponse = "scene.node.remove.response";

    /// <summary>
    /// Group names use scene.group where node names use scene.node, and both sets include a rename
    /// and an object-path update.
    /// </summary>
    public const string SceneGroupCreate = "scene.group.create";
    public const string SceneGroupCreateResponse = "scene.group.create.response";
    public const string SceneGroupDissolve = "scene.group.dissolve";
    public const string SceneGroupDissolveResponse = "scene.group.dissolve.response";
    public const string SceneGroupRename = "scene.group.rename";
    public const string SceneGroupRenameResponse = "scene.group.rename.response";
    /// <summary>
    /// object-path is one dot-separated segment with a hyphen inside, so splitting
    /// scene.group.object-path.update on dots gives four parts: scene, group, object-path and
    /// update.
    /// </summary>
    public const string SceneGroupObjectPathUpdate = "scene.group.object-path.update";
    public const string SceneGroupObjectPathUpdateResponse = "scene.group.object-path.update.response";

    /// <summary>
    /// scene.node.clone, scene.node.replace-model, scene.node.create and scene.subscene.insert are
    /// declared without .response partners, unlike most scene.node names.
    /// </summary>
    public const string SceneNodeClone = "scene.node.clone";

    public const string SceneNodeReplaceModel = "scene.node.replace-model";

    public const string SceneNodeCreate = "scene.node.create";

    /// <summary>
    /// The value folds the identifier's SubScene into the single lower-case segment subscene.
    /// </summary>
    public const string SceneSubSceneInsert = "scene.subscene.insert";
    public const string SceneNodeRename = "scene.node.rename";
    public const string SceneNodeRenameResponse = "scene.node.rename.response";

    /// <summary>
    /// scene.node.transform.update has no .response partner, unlike the lock, visibility and other
    /// scene.node update names that follow.
    /// </summary>
    public const string SceneNodeTransformUpdate = "scene.node.transform.update";

    public const string SceneNodeLockUpdate = "scene.node.lock.update";
    public const string SceneNodeLockUpdateResponse = "scene.node.lock.update.response";

    public const string SceneNodeVisibilityUpdate = "scene.node.visibility.update";
    public const string SceneNodeVisibilityUpdateResponse = "scene.node.visibility.update.response";

    public const string SceneNodeWireframeUpdate = "scene.node.wireframe.update";
    public const string SceneNodeWireframeUpdateResponse = "scene.node.wireframe.update.response";

    public const string SceneNodeMaterialUpdate = "scene.node.material.update";
    public const string SceneNodeMaterialUpdateResponse = "scene.node.material.update.response";

    /// <summary>
    /// The value writes RalbetixProps from the identifier as the one lower-case segment
    /// ralbetixprops.
    /// </summary>
    public const string SceneNodeRalbetixPropsUpdate = "scene.node.ralbetixprops.update";
    public const string SceneNodeRalbetixPropsUpdateResponse = "scene.node.ralbetixprops.update.response";

    public const string SceneNodePhysicsUpdate = "scene.node.physics.update";
    public const string SceneNodePhysicsUpdateResponse = "scene.node.physics.update.response";

    /// <summary>
    /// This value adds a config segment to scene.node.physics.update; both start with
    /// scene.node.physics, but only the shorter one ends with physics.update.
    /// </summary>
    public const string SceneNodePhysicsConfigUpdate = "scene.node.physics.config.update";
    public const string SceneNodePhysicsConfigUpdateResponse = "scene.node.physics.config.update.response";

    public const string SceneNodeHighlightUpdate = "scene.node.highlight.update";
    public const string SceneNodeHighlightUpdateResponse = "scene.node.highlight.update.response";

    public const string SceneNodeCutawayUpdate = "scene.node.cutaway.update";
    public const string SceneNodeCutawayUpdateResponse = "scene.node.cutaway.update.response";

    public const string SceneNodeObjectPathUpdate = "scene.node.object-path.update";
    public const string SceneNodeObjectPathUpdateResponse = "scene.node.object-path.update.response";

    /// <summary>
    /// proximity-sensors and custom-expressions are hyphenated single segments, as with object-path
    /// above.
    /// </summary>
    public const string SceneNodeProximitySensorsUpdate = "scene.node.proximity-sensors.update";
    public const string SceneNodeProximitySensorsUpdateResponse = "scene.node.proximity-sensors.update.response";

    public const string SceneNodeCustomExpressionsUpdate = "scene.node.custom-expressions.update";
    public const string SceneNodeCustomExpressionsUpdateResponse = "scene.node.custom-expressions.update.response";

    /// <summary>
    /// global-custom-expressions is one segment under project, separate from the global. prefix
    /// used by the global asset names further down; a check for a value starting with global.
    /// matches neither of these two names.
    /// </summary>
    public const string ProjectGlobalCustomExpressionsGet = "project.global-custom-expressions.get";
    public const string ProjectGlobalCustomExpressionsGetResponse = "project.global-custom-expressions.get.response";

    public const string ProjectGlobalCustomExpressionsUpdate = "project.global-custom-expressions.update";
    public const string ProjectGlobalCustomExpressionsUpdateResponse = "project.global-custom-expressions.update.response";

    public const string ProjectAvatarConfigGet = "project.avatar-config.get";
    public const string ProjectAvatarConfigGetResponse = "project.avatar-config.get.response";

    public const string ProjectAvatarConfigUpdate = "project.avatar-config.update";
    public const string ProjectAvatarConfigUpdateResponse = "project.avatar-config.update.response";

    /// <summary>
    /// project.avatar-export.start ends with the text export.start, the full value of ExportStart
    /// below, so only a whole-string comparison keeps the two apart.
    /// </summary>
    public const string ProjectAvatarExportStart = "project.avatar-export.start";
    public const string ProjectAvatarExportStartResponse = "project.avatar-export.start.response";

    public const string SceneNodeEmitterUpdate = "scene.node.emitter.update";
    public const string SceneNodeEmitterUpdateResponse = "scene.node.emitter.update.response";

    public const string SceneNodeWaterSurfaceUpdate = "scene.node.water-surface.update";
    public const string SceneNodeWaterSurfaceUpdateResponse = "scene.node.water-surface.update.response";

    public const string SceneNodeAudioEmitterUpdate = "scene.node.audio-emitter.update";
    public const string SceneNodeAudioEmitterUpdateResponse = "scene.node.audio-emitter.update.response";

    /// <summary>
    /// The value lower-cases the identifier's Sprite2D to sprite2d.
    /// </summary>
    public const string SceneNodeSprite2DUpdate = "scene.node.sprite2d.update";
    public const string SceneNodeSprite2DUpdateResponse = "scene.node.sprite2d.update.response";

    public const string SceneNodeExplorationStarterPointUpdate = "scene.node.exploration-starter-point.update";
    public const string SceneNodeExplorationStarterPointUpdateResponse = "scene.node.exploration-starter-point.update.response";

    /// <summary>
    /// scene.light-settings.update and scene.composition.update have no node segment, unlike
    /// scene.node.virtual-camera.update between them.
    /// </summary>
    public const string SceneLightSettingsUpdate = "scene.light-settings.update";
    public const string SceneLightSettingsUpdateResponse = "scene.light-settings.update.response";

    public const string SceneNodeVirtualCameraUpdate = "scene.node.virtual-camera.update";
    public const string SceneNodeVirtualCameraUpdateResponse = "scene.node.virtual-camera.update.response";

    public const string SceneCompositionUpdate = "scene.composition.update";
    public const string SceneCompositionUpdateResponse = "scene.composition.update.response";

    /// <summary>
    /// The character names put pose, pose-adjustments, pose-asset, expression or animation after
    /// scene.character; pose, pose-adjustments and pose-asset are three different segments, so a
    /// match on the pose segment alone picks out only the first.
    /// </summary>
    public const string SceneCharacterPoseApply = "scene.character.pose.apply";
    public const string SceneCharacterPoseApplyResponse =
        "scene.character.pose.apply.response";

    public const string SceneCharacterPoseAdjustmentsUpdate = "scene.character.pose-adjustments.update";
    public const string SceneCharacterPoseAdjustmentsUpdateResponse =
        "scene.character.pose-adjustments.update.response";

    public const string SceneCharacterPoseAssetSave = "scene.character.pose-asset.save";
    public const string SceneCharacterPoseAssetSaveResponse =
        "scene.character.pose-asset.save.response";

    public const string SceneCharacterExpressionApply = "scene.character.expression.apply";
    public const string SceneCharacterExpressionApplyResponse =
        "scene.character.expression.apply.response";
    public const string SceneCharacterAnimationApply = "scene.character.animation.apply";
    public const string SceneCharacterAnimationApplyResponse =
        "scene.character.animation.apply.response";

    /// <summary>
    /// form-slot create, update and remove follow the same request and .response pairing as the
    /// node names.
    /// </summary>
    public const string SceneFormSlotCreate = "scene.form-slot.create";
    public const string SceneFormSlotCreateResponse = "scene.form-slot.create.response";

    public const string SceneFormSlotUpdate = "scene.form-slot.update";
    public const string SceneFormSlotUpdateResponse = "scene.form-slot.update.response";

    public const string SceneFormSlotRemove = "scene.form-slot.remove";
    public const string SceneFormSlotRemoveResponse = "scene.form-slot.remove.response";

    /// <summary>
    /// scene.changed is a standalone name with no .response partner.
    /// </summary>
    public const string SceneChanged = "scene.changed";

    /// <summary>
    /// asset.insert has no partner, while asset.delete, asset.metadata.update and the other asset
    /// names below do.
    /// </summary>
    public const string AssetInsert = "asset.insert";

    public const string AssetDelete = "asset.delete";
    public const string AssetDeleteResponse = "asset.delete.response";

    public const string AssetMetadataUpdate = "asset.metadata.update";
    public const string AssetMetadataUpdateResponse = "asset.metadata.update.response";

    public const string AssetThumbnailGenerate = "asset.thumbnail.generate";
    public const string AssetThumbnailGenerateResponse = "asset.thumbnail.generate.response";

    /// <summary>
    /// asset.optimize and assets.optimize differ by one letter in the first segment, as do
    /// AssetOptimize and AssetsOptimize; the same singular and plural split repeats for
    /// global.asset.optimize and global.assets.optimize.
    /// </summary>
    public const string AssetOptimize = "asset.optimize";
    public const string AssetOptimizeResponse = "asset.optimize.response";

    public const string AssetsOptimize = "assets.optimize";
    public const string AssetsOptimizeResponse = "assets.optimize.response";

    /// <summary>
    /// project.optimization and global.optimization below share their stop and status segments, so
    /// the first segment must be checked to tell them apart.
    /// </summary>
    public const string ProjectOptimizationStop = "project.optimization.stop";
    public const string ProjectOptimizationStopResponse = "project.optimization.stop.response";

    public const string ProjectOptimizationStatus = "project.optimization.status";
    public const string ProjectOptimizationStatusResponse = "project.optimization.status.response";

    /// <summary>
    /// The global names mirror the asset names, e.g. global.assets.catalog.get alongside
    /// assets.catalog.get and global.asset.metadata.update alongside asset.metadata.update; the
    /// global prefix is the only difference in each such pair.
    /// </summary>
    public const string GlobalAssetsCatalogGet = "global.assets.catalog.get";
    public const string GlobalAssetsCatalogGetResponse = "global.assets.catalog.get.response";

    public const string GlobalAssetImportPick = "global.asset.import.pick";
    public const string GlobalAssetImportPickResponse = "global.asset.import.pick.response";

    public const string GlobalAssetImportConfirm = "global.asset.import.confirm";
    public const string GlobalAssetImportConfirmResponse = "global.asset.import.confirm.response";

    public const string GlobalAssetMetadataUpdate = "global.asset.metadata.update";
    public const string GlobalAssetMetadataUpdateResponse = "global.asset.metadata.update.response";

    public const string GlobalAssetDelete = "global.asset.delete";
    public const string GlobalAssetDeleteResponse = "global.asset.delete.response";

    public const string GlobalAssetOptimize = "global.asset.optimize";
    public const string GlobalAssetOptimizeResponse = "global.asset.optimize.response";

    public const string GlobalAssetsOptimize = "global.assets.optimize";
    public const string GlobalAssetsOptimizeResponse = "global.assets.optimize.response";

    public const string GlobalOptimizationStop = "global.optimization.stop";
    public const string GlobalOptimizationStopResponse = "global.optimization.stop.response";

    public const string GlobalOptimizationStatus = "global.optimization.status";
    public const string GlobalOptimizationStatusResponse = "global.optimization.status.response";

    /// <summary>
    /// addToProject is camel-cased inside its segment, unlike the hyphenated segments elsewhere;
    /// under an ordinal, case-sensitive comparison global.asset.addtoproject would be a different
    /// name.
    /// </summary>
    public const string GlobalAssetAddToProject = "global.asset.addToProject";
    public const string GlobalAssetAddToProjectResponse = "global.asset.addToProject.response";

    /// <summary>
    /// generated.image.asset.create puts asset third, so it does not start with asset. and falls
    /// outside the asset names' prefix.
    /// </summary>
    public const string GeneratedImageAssetCreate = "generated.image.asset.create";
    public const string GeneratedImageAssetCreateResponse = "generated.image.asset.create.response";

    /// <summary>
    /// asset.binary.read and thumbnail.binary.read share binary.read and differ only in the first
    /// segment.
    /// </summary>
    public const string AssetBinaryRead = "asset.binary.read";
    public const string AssetBinaryReadResponse = "asset.binary.read.response";

    public const string ThumbnailBinaryRead = "thumbnail.binary.read";
    public const string ThumbnailBinaryReadResponse = "thumbnail.binary.read.response";

    /// <summary>
    /// asset.import.pick, asset.import.confirm and asset.import.dialog differ only in their last
    /// segment.
    /// </summary>
    public const string AssetImportPick = "asset.import.pick";
    public const string AssetImportPickResponse = "asset.import.pick.response";

    public const string AssetImportConfirm = "asset.import.confirm";
    public const string AssetImportConfirmResponse = "asset.import.confirm.response";

    public const string AssetImportDialog = "asset.import.dialog";
    public const string AssetImportDialogResponse = "asset.import.dialog.response";

    public const string AssetsCatalogGet = "assets.catalog.get";
    public const string AssetsCatalogGetResponse = "assets.catalog.get.response";

    public const string TtsVoicesGet = "tts.voices.get";
    public const string TtsVoicesGetResponse = "tts.voices.get.response";

    public const string TtsPreview = "tts.preview";
    public const string TtsPreviewResponse = "tts.preview.response";

    public const string TtsStop = "tts.stop";
    public const string TtsStopResponse = "tts.stop.response";

    public const string TtsAudioRender = "tts.audio.render";
    public const string TtsAudioRenderResponse = "tts.audio.render.response";

    /// <summary>
    /// The edge.tts names start with edge, so a check for the prefix tts. does not match them;
    /// edge.tts.validate.progress has its own .response partner, unlike export.progress further
    /// down.
    /// </summary>
    public const string EdgeTtsValidateStart = "edge.tts.validate.start";
    public const string EdgeTtsValidateStartResponse = "edge.tts.validate.start.response";
    public const string EdgeTtsValidateProgress = "edge.tts.validate.progress";
    public const string EdgeTtsValidateProgressResponse = "edge.tts.validate.progress.response";
    public const string EdgeTtsValidateCancel = "edge.tts.validate.cancel";
    public const string EdgeTtsValidateCancelResponse = "edge.tts.validate.cancel.response";

    public const string VroidLaunch = "vroid.launch";
    public const string VroidLaunchResponse = "vroid.launch.response";

    public const string AiServiceStart = "ai.service.start";
    public const string AiServiceStartResponse = "ai.service.start.response";
    public const string AiServiceStop = "ai.service.stop";
    public const string AiServiceStopResponse = "ai.service.stop.response";
    public const string AiServiceStatus = "ai.service.status";
    public const string AiServiceStatusResponse = "ai.service.status.response";

    public const string SceneInspectorGet = "scene.inspector.get";
    public const string SceneInspectorGetResponse = "scene.inspector.get.response";

    public const string ProjectStructureGet = "project.structure.get";
    public const string ProjectStructureGetResponse = "project.structure.get.response";

    /// <summary>
    /// scene.template.export.zip and scene.template.import.zip carry zip as a final segment, so
    /// they do not end with .save or .load like the other template names.
    /// </summary>
    public const string SceneTemplateSave = "scene.template.save";
    public const string SceneTemplateSaveResponse = "scene.template.save.response";
    public const string SceneTemplateLoad = "scene.template.load";
    public const string SceneTemplateLoadResponse = "scene.template.load.response";
    public const string SceneTemplateExportZip = "scene.template.export.zip";
    public const string SceneTemplateExportZipResponse = "scene.template.export.zip.response";
    public const string SceneTemplateImportZip = "scene.template.import.zip";
    public const string SceneTemplateImportZipResponse = "scene.template.import.zip.response";

    /// <summary>
    /// Prefab names sit under project.prefabs, not under scene like the template names.
    /// </summary>
    public const string ProjectPrefabsLoad = "project.prefabs.load";
    public const string ProjectPrefabsLoadResponse = "project.prefabs.load.response";
    public const string ProjectPrefabsSave = "project.prefabs.save";
    public const string ProjectPrefabsSaveResponse = "project.prefabs.save.response";

    /// <summary>
    /// generate, preview and list under scene.procedural each pair with a .response value.
    /// </summary>
    public const string SceneProceduralGenerate = "scene.procedural.generate";
    public const string SceneProceduralGenerateResponse = "scene.procedural.generate.response";

    public const string SceneProceduralPreview = "scene.procedural.preview";
    public const string SceneProceduralPreviewResponse = "scene.procedural.preview.response";

    public const string SceneProceduralList = "scene.procedural.list";
    public const string SceneProceduralListResponse = "scene.procedural.list.response";
    /// <summary>
    /// project.create.direct differs from project.create.dialog only in its last segment; both
    /// start with project.create.
    /// </summary>
    public const string ProjectCreateDirect = "project.create.direct";
    public const string ProjectCreateDirectResponse = "project.create.direct.response";

    public const string EditorResourcesTreeGet = "editor.resources.tree.get";
    public const string EditorResourcesTreeGetResponse = "editor.resources.tree.get.response";

    /// <summary>
    /// thumbnail.generated ends in generated, not generate, and has no .response partner.
    /// </summary>
    public const string ThumbnailGenerated = "thumbnail.generated";

    /// <summary>
    /// export.start, export.cancel and export.chunk have .response partners; export.progress and
    /// export.completed do not, and export.failed sits with the error names at the end.
    /// </summary>
    public const string ExportStart = "export.start";
    public const string ExportStartResponse = "export.start.response";

    public const string ExportCancel = "export.cancel";
    public const string ExportCancelResponse = "export.cancel.response";

    public const string ExportChunk = "export.chunk";
    public const string ExportChunkResponse = "export.chunk.response";

    public const string ExportProgress = "export.progress";

    public const string ExportCompleted = "export.completed";

    /// <summary>
    /// webplayer.export.start begins with webplayer, so a check for the prefix export. does not
    /// match it.
    /// </summary>
    public const string WebPlayerExportStart = "webplayer.export.start";
    public const string WebPlayerExportStartResponse = "webplayer.export.start.response";

    public const string AppExit = "app.exit";
    public const string AppExitResponse = "app.exit.response";

    /// <summary>
    /// ValidationError, AssetNotFound and ExportFailed repeat identifiers from BridgeErrorCodes
    /// with different values: validation.error here against validation_error there, asset.notFound
    /// against asset_not_found, export.failed against export_failed. A value from one class never
    /// equals its counterpart from the other.
    /// </summary>
    public const string ValidationError = "validation.error";

    public const string AssetNotFound = "asset.notFound";

    public const string ExportFailed = "export.failed";

    /// <summary>
    /// The identifier reverses the word order of BridgeErrorCodes.UnsupportedProtocolVersion, and
    /// the value protocol.unsupportedVersion is camel-cased, unlike unsupported_protocol_version
    /// there.
    /// </summary>
    public const string ProtocolUnsupportedVersion = "protocol.unsupportedVersion";
}
