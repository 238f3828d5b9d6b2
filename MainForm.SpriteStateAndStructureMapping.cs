/*
 * Converts sprite state machine data between the document model and the metadata DTOs in both
 * directions, and flattens a project document into a structure response. The two state-machine
 * mappers mirror each other field for field. Each parameter default and condition value goes
 * through the value helpers, which reduce a value to a boolean, a float number, or neither. The
 * project mapping emits pages and panels sorted by their Order values, with their IDs rendered as
 * strings.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using System.Windows.Forms;
using MeldeTro.Application.Assets;
using MeldeTro.Application.Projects;
using MeldeTro.Shared.Messages;

namespace MeldeTro
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// A null state machine maps to null so an absent machine stays absent. Otherwise the
        /// parameter, state, transition and condition sequences are each copied into new lists in
        /// source order. Only default and condition values need conversion; they become untyped
        /// payloads.
        /// </summary>
        private static SpriteStateMachineMetadataDto? MapSpriteStateMachineMetadata(SpriteStateMachineDocument? stateMachine)
        {
            if (stateMachine is null)
            {
                return null;
            }

            return new SpriteStateMachineMetadataDto(
                stateMachine.DefaultState,
                stateMachine.Parameters.Select(parameter => new SpriteStateParameterMetadataDto(
                    parameter.Name,
                    parameter.Type,
                    MapSpriteStateValuePayload(parameter.DefaultValue))).ToList(),
                stateMachine.States.Select(state => new SpriteStateMetadataDto(
                    state.Name,
                    state.Animation,
                    state.Loop,
                    state.Speed,
                    state.FlipPolicy,
                    state.Role)).ToList(),
                stateMachine.Transitions.Select(transition => new SpriteStateTransitionMetadataDto(
                    transition.From,
                    transition.To,
                    transition.Conditions.Select(condition => new SpriteStateConditionMetadataDto(
                        condition.Parameter,
                        condition.Op,
                        MapSpriteStateValuePayload(condition.Value))).ToList(),
                    transition.Priority)).ToList());
        }

        /// <summary>
        /// This is the inverse of MapSpriteStateMachineMetadata. Parameter defaults and condition
        /// values arrive as untyped objects and go through MapSpriteStateValueDocument. A null or
        /// unrecognized value therefore becomes an empty value document rather than null.
        /// </summary>
        private static SpriteStateMachineDocument? MapSpriteStateMachineDocument(SpriteStateMachineMetadataDto? stateMachine)
        {
            if (stateMachine is null)
            {
                return null;
            }

            return new SpriteStateMachineDocument(
                stateMachine.DefaultState,
                stateMachine.Parameters.Select(parameter => new SpriteStateParameterDocument(
                    parameter.Name,
                    parameter.Type,
                    MapSpriteStateValueDocument(parameter.DefaultValue))).ToList(),
                stateMachine.States.Select(state => new SpriteStateDocument(
                    state.Name,
                    state.Animation,
                    state.Loop,
                    state.Speed,
                    state.FlipPolicy,
                    state.Role)).ToList(),
                stateMachine.Transitions.Select(transition => new SpriteStateTransitionDocument(
                    transition.From,
                    transition.To,
                    transition.Conditions.Select(condition => new SpriteStateConditionDocument(
                        condition.Parameter,
                        condition.Op,
                        MapSpriteStateValueDocument(condition.Value))).ToList(),
                    transition.Priority)).ToList());
        }

        /// <summary>
        /// Every numeric CLR type collapses to a float NumberValue, so a double is narrowed; for
        /// example, 0.1 as a double becomes the nearest float. The JsonElement arm handles values
        /// that still hold raw JSON. It maps true and false to booleans and tries TryGetSingle
        /// first for numbers, falling back to GetDouble cast to float. Strings, JSON nulls,
        /// objects, other types and a null input all match a discard arm and yield an empty
        /// document.
        /// </summary>
        private static SpriteStateValueDocument? MapSpriteStateValueDocument(object? value) =>
            value switch
            {
                bool boolean => new SpriteStateValueDocument(boolean),
                float number => new SpriteStateValueDocument(NumberValue: number),
                double number => new SpriteStateValueDocument(NumberValue: (float)number),
                int number => new SpriteStateValueDocument(NumberValue: number),
                long number => new SpriteStateValueDocument(NumberValue: number),
                JsonElement element => element.ValueKind switch
                {
                    JsonValueKind.True => new SpriteStateValueDocument(true),
                    JsonValueKind.False => new SpriteStateValueDocument(false),
                    JsonValueKind.Number when element.TryGetSingle(out var number) => new SpriteStateValueDocument(NumberValue: number),
                    JsonValueKind.Number => new SpriteStateValueDocument(NumberValue: (float)element.GetDouble()),
                    _ => new SpriteStateValueDocument()
                },
                _ => new SpriteStateValueDocument()
            };

        /// <summary>
        /// BooleanValue is checked first, so a document carrying both values yields the boolean. A
        /// null document, or one holding neither value, yields null. After a round trip, every
        /// number comes back as a float; for example, an int 3 becomes 3f.
        /// </summary>
        private static object? MapSpriteStateValuePayload(SpriteStateValueDocument? value) =>
            value?.BooleanValue is bool boolean ? boolean :
            value?.NumberValue is float number ? number :
            null;

        /// <summary>
        /// A null map gives null. Otherwise each entry's value is converted on its own with its key
        /// unchanged, so unrecognized values become empty documents rather than being dropped.
        /// </summary>
        private static IReadOnlyDictionary<string, SpriteStateValueDocument>? MapSpriteStateValueDocumentMap(IReadOnlyDictionary<string, object?>? values) =>
            values?.ToDictionary(entry => entry.Key, entry => MapSpriteStateValueDocument(entry.Value));

        /// <summary>
        /// Pages are ordered by Order, and the panels within each page are ordered by their own
        /// Order. OrderBy is stable, so items with equal Order values keep their document order.
        /// The optional draft and draft library are passed through untouched and default to null.
        /// </summary>
        private static ProjectStructureResponseDto MapProjectStructure(
            ProjectDocument project,
            SceneComicDraftPersistenceDto? sceneComicDraft = null,
            IReadOnlyList<SceneComicDraftLibraryEntryDto>? sceneComicDraftLibrary = null) =>
            new(
                project.ProjectId.ToString(),
                project.Name,
                project.Author,
                project.FormatVersion,
                project.Pages
                    .OrderBy(page => page.Order)
                    .Select(page => new ProjectPageDto(
                        page.PageId.ToString(),
                        page.Title,
                        page.Order,
                        page.Panels
                            .OrderBy(panel => panel.Order)
                            .Select(panel => new ProjectPanelDto(
                                panel.PanelId.ToString(),
                                panel.SceneId.ToString(),
                                panel.Title,
                                panel.Order,
                                new PanelBoundsDto(
                                    panel.Bounds.X,
                                    panel.Bounds.Y,
                                    panel.Bounds.Width,
                                    panel.Bounds.Height),
                                new PanelFramingDto(
                                    panel.Framing.Zoom,
                                    panel.Framing.FocusX,
                                    panel.Framing.FocusY),
                                panel.ThumbnailPath,
                                panel.PresentationMode,
                                panel.IsReusableTemplate,
                                panel.ReusableTemplateName))
                            .ToList()))
                    .ToList(),
                sceneComicDraft,
                sceneComicDraftLibrary);
    }
}
