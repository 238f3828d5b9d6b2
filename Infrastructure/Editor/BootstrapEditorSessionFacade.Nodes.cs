/*
 * Implements the node, group and form-slot editing operations of the editor session facade against
 * an in-memory PanelScene. Every public method first throws if the token is already cancelled,
 * resolves the target scene with GetRequiredScene from the project, page and panel ids, applies
 * its change, and calls TouchProject with the project id before returning. The methods are not
 * async and await nothing, so the work runs on the caller's thread and each returned task is
 * already complete. Validation failures therefore throw straight out of the call instead of coming
 * back as a faulted task. Insert and clone operations create a node with a fresh SceneNodeId, name
 * it through CreateUniqueNodeName, add it to the scene, and pass only its id to SelectNodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MeldeTro.Application.Editor;
using MeldeTro.Domain.Assets;
using MeldeTro.Domain.Common.Identifiers;
using MeldeTro.Domain.Common.Mathematics;
using MeldeTro.Domain.Scenes;

namespace MeldeTro.Infrastructure.Editor
{
    public sealed partial class BootstrapEditorSessionFacade : IEditorSessionFacade
    {
        /// <summary>
        /// Returns scene.SelectedNodeIds as read after SelectNodes ran, copied into a list with
        /// ToList, rather than echoing the requested ids back.
        /// </summary>
        public Task<IReadOnlyList<SceneNodeId>> SelectNodesAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            IReadOnlyCollection<SceneNodeId> nodeIds,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            scene.SelectNodes(nodeIds);
            TouchProject(projectId);
            return Task.FromResult<IReadOnlyList<SceneNodeId>>(scene.SelectedNodeIds.ToList());
        }

        /// <summary>
        /// The result is built from the group that scene.CreateGroup returned, so it reflects the
        /// name and members the scene accepted; the member ids are copied into a list.
        /// </summary>
        public Task<SceneGroupDocument> CreateSceneGroupAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            string name,
            IReadOnlyCollection<SceneNodeId> nodeIds,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            // A null, empty or whitespace name falls back to a generated default; any other name
            // is trimmed, so "  Arms " becomes "Arms".
            string normalizedName = string.IsNullOrWhiteSpace(name) ? CreateDefaultGroupName(scene) : name.Trim();
            SceneNodeGroup group = scene.CreateGroup(normalizedName, nodeIds);
            TouchProject(projectId);
            return Task.FromResult(new SceneGroupDocument(
                group.Id,
                group.Name,
                group.MemberNodeIds.ToList(),
                group.Pivot,
                group.ObjectPath));
        }

        /// <summary>
        /// Passes the group id to scene.DissolveGroup and then touches the project; there is no
        /// result.
        /// </summary>
        public Task DissolveSceneGroupAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            SceneNodeGroupId groupId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            scene.DissolveGroup(groupId);
            TouchProject(projectId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Unlike CreateSceneGroupAsync, the name is passed to RenameGroup as given, with no
        /// trimming and no default for blank input.
        /// </summary>
        public Task RenameSceneGroupAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            SceneNodeGroupId groupId,
            string name,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            scene.RenameGroup(groupId, name);
            TouchProject(projectId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// The object path is nullable and is forwarded unchanged, so a null value reaches
        /// SetGroupObjectPath as null.
        /// </summary>
        public Task UpdateSceneGroupObjectPathAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            SceneNodeGroupId groupId,
            ObjectPath? objectPath,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            scene.SetGroupObjectPath(groupId, objectPath);
            TouchProject(projectId);
            return Task.CompletedTask;
        }

        // ── FormSlots ─────────────────────────────────────────────────

        public Task<FormSlotDefinition> AddFormSlotAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            FormSlotCreateDocument document,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ArgumentNullException.ThrowIfNull(document);
            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            // The new slot's Id and MeshName come from CreateDefault for the requested mesh, and
            // the defaults also supply the name when the document leaves it blank.
            FormSlotDefinition defaults = FormSlotDefinition.CreateDefault(document.MeshName);
            string name = string.IsNullOrWhiteSpace(document.Name)
                ? defaults.Name
                : document.Name.Trim();
            string? description = string.IsNullOrWhiteSpace(document.Description)
                ? null
                : document.Description.Trim();
            // Missing size defaults to 800 by 600 pixels.
            int width = document.Width ?? 800;
            int height = document.Height ?? 600;
            // With no mode given, GetValueOrDefault yields the enum's zero value.
            FormSlotInteractionMode mode = document.InteractionMode.GetValueOrDefault();
            // Missing update frequency defaults to 15 Hz.
            int freq = document.UpdateFrequencyHz ?? 15;
            string? bezel = string.IsNullOrWhiteSpace(document.BezelMesh)
                ? null
                : document.BezelMesh.Trim();
            FormSlotVsHints hints = document.Hints;
            // Default bounds form a box 1 unit wide, 1 unit high and 0.02 deep, centred on the
            // origin: -0.5..0.5 on X and Y, -0.01..0.01 on Z.
            Vector3Value bMin = document.BoundsMin ?? new Vector3Value(-0.5f, -0.5f, -0.01f);
            Vector3Value bMax = document.BoundsMax ?? new Vector3Value(0.5f, 0.5f, 0.01f);
            FormSlotDefinition slot = new(
                defaults.Id,
                name,
                defaults.MeshName,
                bMin,
                bMax,
                width,
                height,
                mode,
                freq,
                description,
                bezel,
                hints);
            scene.AddFormSlot(slot);
            TouchProject(projectId);
            // Returns the result of slot.Clone() instead of the instance handed to
            // scene.AddFormSlot.
            return Task.FromResult(slot.Clone());
        }

        public Task UpdateFormSlotAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            string slotId,
            FormSlotUpdateDocument document,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ArgumentNullException.ThrowIfNull(document);
            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            // The slot is found by exact, case-sensitive Id match; when no slot matches, this
            // throws InvalidOperationException before anything is changed.
            FormSlotDefinition? slot = scene.FormSlots.FirstOrDefault(s => s.Id == slotId)
                ?? throw new InvalidOperationException($"Form slot '{slotId}' does not exist in the scene.");
            // A blank name keeps the current name, so a slot name cannot be cleared through this
            // call.
            string name = string.IsNullOrWhiteSpace(document.Name) ? slot.Name : document.Name.Trim();
            // Description has three states: null keeps the current value, whitespace clears it to
            // null, and any other text is trimmed and stored.
            string? description = document.Description is not null
                ? (string.IsNullOrWhiteSpace(document.Description) ? null : document.Description.Trim())
                : slot.Description;
            int width = document.Width ?? slot.Width;
            int height = document.Height ?? slot.Height;
            FormSlotInteractionMode mode = document.InteractionMode ?? slot.InteractionMode;
            int freq = document.UpdateFrequencyHz ?? slot.UpdateFrequencyHz;
            // BezelMesh follows the same three states as Description: null keeps, whitespace
            // clears, other text is trimmed.
            string? bezel = document.BezelMesh is not null
                ? (string.IsNullOrWhiteSpace(document.BezelMesh) ? null : document.BezelMesh.Trim())
                : slot.BezelMesh;
            FormSlotVsHints hints = document.Hints ?? slot.Hints;
            // Mutates the slot object taken from scene.FormSlots directly; Update runs before the
            // bounds step, so these fields are applied whether or not the bounds change.
            slot.Update(name, description, width, height, mode, freq, bezel, hints);
            // Bounds change only when both corners are supplied; a document with only BoundsMin or
            // only BoundsMax leaves the bounds as they were.
            if (document.BoundsMin.HasValue && document.BoundsMax.HasValue)
            {
                slot.UpdateBounds(document.BoundsMin.Value, document.BoundsMax.Value);
            }
            TouchProject(projectId);
            return Task.CompletedTask;
        }




        /// <summary>
        /// Forwards the slot id to scene.RemoveFormSlot, with no lookup here first.
        /// </summary>
        public Task RemoveFormSlotAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            string slotId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            scene.RemoveFormSlot(slotId);
            TouchProject(projectId);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Counts upward from the current group count plus one until a free "Grupo N" name is
        /// found. The comparison ignores case. Example: with three groups named "Grupo 4", "grupo
        /// 5" and "Legs", next starts at 4, skips 4 and 5, and the method returns "Grupo 6".
        /// </summary>
        private static string CreateDefaultGroupName(PanelScene scene)
        {
            HashSet<string> existing = scene.Groups.Select(group => group.Name).ToHashSet(StringComparer.OrdinalIgnoreCase);
            int next = scene.Groups.Count + 1;

            while (existing.Contains($"Grupo {next}"))
            {
                next++;
            }

            return $"Grupo {next}";
        }

        /// <summary>
        /// Forwards the node id to scene.RemoveNode, with no lookup here first.
        /// </summary>
        public Task RemoveNodeAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            SceneNodeId nodeId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            scene.RemoveNode(nodeId);
            TouchProject(projectId);
            return Task.CompletedTask;
        }

        public Task<SceneNodeId> CloneNodeAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            SceneNodeId nodeId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            // When the source node is not in scene.Nodes, this throws InvalidOperationException
            // before any id is generated or anything is added.
            SceneNode source = scene.Nodes.FirstOrDefault(node => node.Id == nodeId)
                ?? throw new InvalidOperationException($"Node '{nodeId}' does not exist in the scene.");

            SceneNodeId newId = SceneNodeId.New();
            // Each clone call gets its own new, empty SceneNodeId map.
            var newNode = source.CloneWithNewId(newId, new Dictionary<SceneNodeId, SceneNodeId>());
            // The copy's base name is the source name plus " copia", so "Lamp" starts as "Lamp
            // copia" before CreateUniqueNodeName adjusts it.
            newNode.Rename(CreateUniqueNodeName(scene, source.Name + " copia"));
            scene.AddNode(newNode);
            scene.SelectNodes([newId]);
            TouchProject(projectId);
            return Task.FromResult(newId);
        }

        public Task ReplaceNodeModelAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            SceneNodeId nodeId,
            AssetId assetId,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            // The session is resolved before the scene, and the asset is looked up in that
            // session's AssetCatalog by id; a missing asset throws InvalidOperationException.
            SessionState session = GetRequiredSession(projectId);
            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            var asset = session.AssetCatalog.FirstOrDefault(item => item.AssetId == assetId)
                ?? throw new InvalidOperationException($"Asset '{assetId}' does not exist in the active catalog.");

            // The node kind comes only from MapNodeKind on the asset type. Unlike
            // InsertAssetAsync, no Sprites2D category check is made here.
            scene.ReplaceNodeModel(
                nodeId,
                new AssetReference(asset.AssetId, asset.AssetType, asset.SourcePackageId, asset.Version),
                MapNodeKind(asset.AssetType));
            TouchProject(projectId);
            return Task.CompletedTask;
        }

        public Task<SceneNodeId> InsertAssetAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            AssetId assetId,
            Application.Scenes.TransformSnapshot transform,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            SessionState session = GetRequiredSession(projectId);
            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            var asset = session.AssetCatalog.FirstOrDefault(item => item.AssetId == assetId)
                ?? throw new InvalidOperationException($"Asset '{assetId}' does not exist in the active catalog.");

            // An asset whose category equals "Sprites2D", ignoring case, becomes a Sprite node
            // whatever its asset type. Any other category takes its kind from MapNodeKind.
            SceneNodeKind nodeKind = string.Equals(asset.Category, "Sprites2D", StringComparison.OrdinalIgnoreCase)
                ? SceneNodeKind.Sprite
                : MapNodeKind(asset.AssetType);
            // The catalog display name is the base for the node name, so a second insert of the
            // same asset goes through CreateUniqueNodeName against names already in the scene.
            string nodeName = CreateUniqueNodeName(scene, asset.DisplayName);
            SceneNodeId nodeId = SceneNodeId.New();
            var node = new SceneNode(
                nodeId,
                nodeName,
                nodeKind,
                MapTransform(transform),
                new AssetReference(asset.AssetId, asset.AssetType, asset.SourcePackageId, asset.Version));
            scene.AddNode(node);
            scene.SelectNodes([nodeId]);
            TouchProject(projectId);
            return Task.FromResult(nodeId);
        }

        public Task<SceneNodeId> InsertSubSceneInstanceAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            SubSceneInsertDocument document,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ArgumentNullException.ThrowIfNull(document);

            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            // Guid.Parse throws ArgumentNullException on null and FormatException on malformed
            // text, so a bad id fails before any panel lookup.
            SceneId sourceSceneId = new(Guid.Parse(document.SourceSceneId));
            PanelId sourcePanelId = new(Guid.Parse(document.SourcePanelId));
            // Searches the panels of every page in the project, and the panel must match both the
            // requested panel id and the requested scene id.
            var sourcePanel = GetRequiredSession(projectId).Project.Pages
                .SelectMany(page => page.Panels)
                .FirstOrDefault(candidate => candidate.Id == sourcePanelId && candidate.SceneId == sourceSceneId)
                ?? throw new InvalidOperationException("The requested reusable scene source does not exist.");
            // The source must be marked as a reusable template; otherwise this throws and no node
            // is created.
            if (!sourcePanel.Scene.Composition.IsReusableTemplate)
            {
                throw new InvalidOperationException("The requested source scene is not marked as reusable.");
            }

            // Name precedence is a trimmed SourceName from the document, then the composition's
            // ReusableTemplateName, then the source panel's Title.
            string sourceName = !string.IsNullOrWhiteSpace(document.SourceName)
                ? document.SourceName.Trim()
                : sourcePanel.Scene.Composition.ReusableTemplateName ?? sourcePanel.Title;
            string nodeName = CreateUniqueNodeName(scene, sourceName);
            SceneNodeId nodeId = SceneNodeId.New();
            // The instance node holds no asset reference; it records the source scene id, panel id
            // and resolved name as strings.
            var node = new SceneNode(
                nodeId,
                nodeName,
                SceneNodeKind.SubSceneInstance,
                MapTransform(document.Transform),
                subSceneSourceSceneId: sourceSceneId.ToString(),
                subSceneSourcePanelId: sourcePanelId.ToString(),
                subSceneSourceName: sourceName);
            scene.AddNode(node);
            scene.SelectNodes([nodeId]);
            TouchProject(projectId);
            return Task.FromResult(nodeId);
        }

        public Task<SceneNodeId> InsertNodeAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            SceneNodeInsertDocument document,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            ArgumentNullException.ThrowIfNull(document);

            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            string rawType = !string.IsNullOrWhiteSpace(document.NodeType)
                ? document.NodeType.Trim()
                : throw new InvalidOperationException("Node type is required.");
            // Parsing ignores case, so "light" and "LIGHT" both give Light. Enum.TryParse also
            // accepts numeric text and undefined names fail here.
            if (!Enum.TryParse<SceneNodeKind>(rawType, ignoreCase: true, out SceneNodeKind kind))
            {
                throw new InvalidOperationException($"Node type '{rawType}' is not supported.");
            }
            // Only seven kinds may be inserted directly: Group, Light, Emitter, Sound, Sprite,
            // WaterSurface and VirtualCamera. This check also rejects a numeric string that parsed
            // to any other value.
            if (kind != SceneNodeKind.Group
                && kind != SceneNodeKind.Light
                && kind != SceneNodeKind.Emitter
                && kind != SceneNodeKind.Sound
                && kind != SceneNodeKind.Sprite
                && kind != SceneNodeKind.WaterSurface
                && kind != SceneNodeKind.VirtualCamera)
            {
                throw new InvalidOperationException($"Node type '{rawType}' is not available for direct insertion yet.");
            }

            // With no name given, the trimmed type text is the base name, keeping its casing, so
            // type "light" produces a node based on "light".
            string nodeName = CreateUniqueNodeName(scene, !string.IsNullOrWhiteSpace(document.Name)
                ? document.Name.Trim()
                : rawType);
            SceneNodeId nodeId = SceneNodeId.New();
            // The node is built from kind, name and transform alone, with no asset reference.
            var node = new SceneNode(
                nodeId,
                nodeName,
                kind,
                MapTransform(document.Transform));
            scene.AddNode(node);
            scene.SelectNodes([nodeId]);
            TouchProject(projectId);
            return Task.FromResult(nodeId);
        }

        public Task UpdateNodeTransformAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            SceneNodeId nodeId,
            Application.Scenes.TransformSnapshot transform,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            // The incoming snapshot is converted with MapTransform before being handed to
            // scene.UpdateNodeTransform.
            scene.UpdateNodeTransform(
                nodeId,
                MapTransform(transform));
            TouchProject(projectId);
            return Task.CompletedTask;
        }

        public Task RenameNodeAsync(
            ProjectId projectId,
            PageId pageId,
            PanelId panelId,
            SceneNodeId nodeId,
            string name,
            CancellationToken cancellationToken = default)
        {
            cancellationToken.ThrowIfCancellationRequested();
            PanelScene scene = GetRequiredScene(projectId, pageId, panelId);
            // The name is passed to scene.RenameNode untrimmed, and it is not run through
            // CreateUniqueNodeName.
            scene.RenameNode(nodeId, name);
            TouchProject(projectId);
            return Task.CompletedTask;
        }
    }
}
