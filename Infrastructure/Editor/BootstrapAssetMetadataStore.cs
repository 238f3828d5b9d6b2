/*
 * Reads and writes JSON sidecar files that sit beside an asset and share its path plus
 * ".asset.json". It also converts sprite-sheet data between the metadata shape stored in those
 * sidecars and the document shape used by the application layer. Reading tries the asset's own
 * sidecar first. If that is absent and the name ends in ".optimized" before its extension, it
 * falls back to the sidecar of the unoptimized original. Writing targets only the asset's own
 * sidecar path, and the two converters mirror each other field by field, carrying state values as
 * a boolean or a float.
 */
using System.Text.Json;
using MeldeTro.Application.Assets;

namespace MeldeTro.Infrastructure.Editor;

internal static class BootstrapAssetMetadataStore
{
    /// <summary>
    /// Web defaults give camelCase property names and case-insensitive matching on read, and
    /// indentation keeps sidecars readable in a text editor.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true,
    };

    /// <summary>
    /// Returns null instead of throwing when no sidecar exists or its contents cannot be parsed, so
    /// callers treat a corrupt sidecar the same as a missing one.
    /// </summary>
    public static BootstrapAssetMetadata? TryRead(string assetFilePath)
    {
        var metadataPath = GetMetadataPath(assetFilePath);
        if (!File.Exists(metadataPath))
        {
            // The fallback applies only when the asset's own sidecar is missing; a present but
            // unreadable own sidecar still yields null below without trying the original's.
            metadataPath = TryGetOriginalSidecarPath(assetFilePath);
            if (metadataPath is null || !File.Exists(metadataPath))
                return null;
        }

        try
        {
            // A sidecar containing the JSON literal null also produces a null result here.
            return JsonSerializer.Deserialize<BootstrapAssetMetadata>(File.ReadAllText(metadataPath), JsonOptions);
        }
        catch
        {
            // Any failure, whether reading the file or deserializing malformed JSON, is swallowed
            // and reported as null.
            return null;
        }
    }

    /// <summary>
    /// Example: "dir/tree.optimized.glb" gives extension ".glb", effective name "tree.optimized"
    /// and original name "tree". It then tries "dir/tree.glb.asset.json" and afterwards
    /// "dir/tree.gltf.asset.json".
    /// </summary>
    private static string? TryGetOriginalSidecarPath(string filePath)
    {
        var fileName = Path.GetFileName(filePath);
        var extension = Path.GetExtension(fileName);
        var effectiveName = Path.GetFileNameWithoutExtension(fileName);
        const string optimizedSuffix = ".optimized";
        // The suffix check ignores case, so "tree.OPTIMIZED.glb" also qualifies; names without the
        // suffix get no fallback at all.
        if (!effectiveName.EndsWith(optimizedSuffix, StringComparison.OrdinalIgnoreCase))
            return null;

        // The range slice drops exactly the suffix's length from the end, leaving the base name
        // the original file had.
        var originalName = effectiveName[..^optimizedSuffix.Length];
        var directory = Path.GetDirectoryName(filePath)!;
        var candidate = Path.Combine(directory, originalName + extension + ".asset.json");
        if (File.Exists(candidate)) return candidate;

        // Only ".glb" swaps to ".gltf"; every other extension, including ".gltf" itself, swaps to
        // ".glb" as the second candidate.
        var alternateExtension = string.Equals(extension, ".glb", StringComparison.OrdinalIgnoreCase)
            ? ".gltf"
            : ".glb";
        var alternateCanonical = Path.Combine(directory, originalName + alternateExtension + ".asset.json");
        return File.Exists(alternateCanonical) ? alternateCanonical : null;
    }

    /// <summary>
    /// Arguments are checked before any I/O, so invalid input throws without touching disk; an
    /// existing sidecar is overwritten whole.
    /// </summary>
    public static void Write(string assetFilePath, BootstrapAssetMetadata metadata)
    {
        ArgumentException.ThrowIfNullOrWhiteSpace(assetFilePath);
        ArgumentNullException.ThrowIfNull(metadata);
        File.WriteAllText(GetMetadataPath(assetFilePath), JsonSerializer.Serialize(metadata, JsonOptions));
    }

    /// <summary>
    /// Plain concatenation with no normalization: "tree.glb" becomes "tree.glb.asset.json", and
    /// TryGetOriginalSidecarPath builds its candidates the same way.
    /// </summary>
    public static string GetMetadataPath(string assetFilePath) => assetFilePath + ".asset.json";

    /// <summary>
    /// Null in gives null out. Each collection is rebuilt with ToList, so the document holds new
    /// lists rather than the metadata's lists. State values pass through
    /// MapSpriteStateValueDocument because metadata holds them as untyped objects.
    /// </summary>
    public static SpriteSheetDocument? ToSpriteSheetDocument(SpriteSheetMetadata? metadata)
    {
        return metadata is null
            ? null
            : new SpriteSheetDocument(
            metadata.CellWidth,
            metadata.CellHeight,
            metadata.Columns,
            metadata.Rows,
            metadata.MarginX,
            metadata.MarginY,
            metadata.PaddingX,
            metadata.PaddingY,
            metadata.BorderCropX,
            metadata.BorderCropY,
            metadata.PixelArt,
            metadata.DefaultAnimation,
            metadata.Animations
                .Select(animation => new SpriteSheetAnimationDocument(
                    animation.Name,
                    animation.Frames,
                    animation.Fps,
                    animation.Loop,
                    animation.ImageAssetId,
                    animation.GridOverride is null
                        ? null
                        : new SpriteSheetGridOverrideDocument(
                            animation.GridOverride.CellWidth,
                            animation.GridOverride.CellHeight,
                            animation.GridOverride.Columns,
                            animation.GridOverride.Rows,
                            animation.GridOverride.MarginX,
                            animation.GridOverride.MarginY,
                            animation.GridOverride.PaddingX,
                            animation.GridOverride.PaddingY,
                            animation.GridOverride.BorderCropX,
                            animation.GridOverride.BorderCropY)))
                .ToList(),
            metadata.StateMachine is null
                ? null
                : new SpriteStateMachineDocument(
                    metadata.StateMachine.DefaultState,
                    metadata.StateMachine.Parameters
                        .Select(parameter => new SpriteStateParameterDocument(
                            parameter.Name,
                            parameter.Type,
                            MapSpriteStateValueDocument(parameter.DefaultValue)))
                        .ToList(),
                    metadata.StateMachine.States
                        .Select(state => new SpriteStateDocument(
                            state.Name,
                            state.Animation,
                            state.Loop,
                            state.Speed,
                            state.FlipPolicy,
                            state.Role))
                        .ToList(),
                    metadata.StateMachine.Transitions
                        .Select(transition => new SpriteStateTransitionDocument(
                            transition.From,
                            transition.To,
                            transition.Conditions
                                .Select(condition => new SpriteStateConditionDocument(
                                    condition.Parameter,
                                    condition.Op,
                                    MapSpriteStateValueDocument(condition.Value)))
                                .ToList(),
                            transition.Priority))
                        .ToList()));
    }

    /// <summary>
    /// Inverse of ToSpriteSheetDocument: each typed state value is collapsed back to a boxed bool,
    /// a boxed float or null by MapSpriteStateValuePayload.
    /// </summary>
    public static SpriteSheetMetadata? ToSpriteSheetMetadata(SpriteSheetDocument? document)
    {
        return document is null
            ? null
            : new SpriteSheetMetadata(
            document.CellWidth,
            document.CellHeight,
            document.Columns,
            document.Rows,
            document.MarginX,
            document.MarginY,
            document.PaddingX,
            document.PaddingY,
            document.BorderCropX,
            document.BorderCropY,
            document.PixelArt,
            document.DefaultAnimation,
            document.Animations
                .Select(animation => new SpriteSheetAnimationMetadata(
                    animation.Name,
                    animation.Frames,
                    animation.Fps,
                    animation.Loop,
                    animation.ImageAssetId,
                    animation.GridOverride is null
                        ? null
                        : new SpriteSheetGridOverrideMetadata(
                            animation.GridOverride.CellWidth,
                            animation.GridOverride.CellHeight,
                            animation.GridOverride.Columns,
                            animation.GridOverride.Rows,
                            animation.GridOverride.MarginX,
                            animation.GridOverride.MarginY,
                            animation.GridOverride.PaddingX,
                            animation.GridOverride.PaddingY,
                            animation.GridOverride.BorderCropX,
                            animation.GridOverride.BorderCropY)))
                .ToList(),
            document.StateMachine is null
                ? null
                : new SpriteStateMachineMetadata(
                    document.StateMachine.DefaultState,
                    document.StateMachine.Parameters
                        .Select(parameter => new SpriteStateParameterMetadata(
                            parameter.Name,
                            parameter.Type,
                            MapSpriteStateValuePayload(parameter.DefaultValue)))
                        .ToList(),
                    document.StateMachine.States
                        .Select(state => new SpriteStateMetadata(
                            state.Name,
                            state.Animation,
                            state.Loop,
                            state.Speed,
                            state.FlipPolicy,
                            state.Role))
                        .ToList(),
                    document.StateMachine.Transitions
                        .Select(transition => new SpriteStateTransitionMetadata(
                            transition.From,
                            transition.To,
                            transition.Conditions
                                .Select(condition => new SpriteStateConditionMetadata(
                                    condition.Parameter,
                                    condition.Op,
                                    MapSpriteStateValuePayload(condition.Value)))
                                .ToList(),
                            transition.Priority))
                        .ToList()));
    }

    /// <summary>
    /// Metadata values may arrive as CLR primitives or, after being read back from JSON into an
    /// object-typed property, as a JsonElement; both paths end in the same two-field shape. Doubles
    /// and longs are narrowed to float, so 0.1d becomes 0.1f and a large long is rounded to the
    /// nearest float.
    /// </summary>
    private static SpriteStateValueDocument MapSpriteStateValueDocument(object? value)
        => value switch
        {
            bool boolean => new SpriteStateValueDocument(BooleanValue: boolean, NumberValue: null),
            float number => new SpriteStateValueDocument(BooleanValue: null, NumberValue: number),
            double number => new SpriteStateValueDocument(BooleanValue: null, NumberValue: (float)number),
            int number => new SpriteStateValueDocument(BooleanValue: null, NumberValue: number),
            long number => new SpriteStateValueDocument(BooleanValue: null, NumberValue: number),
            JsonElement element => element.ValueKind switch
            {
                JsonValueKind.True => new SpriteStateValueDocument(BooleanValue: true, NumberValue: null),
                JsonValueKind.False => new SpriteStateValueDocument(BooleanValue: false, NumberValue: null),
                JsonValueKind.Number when element.TryGetSingle(out var typedNumber) =>
                    new SpriteStateValueDocument(BooleanValue: null, NumberValue: typedNumber),
                JsonValueKind.Number =>
                    new SpriteStateValueDocument(BooleanValue: null, NumberValue: (float)element.GetDouble()),
                _ => new SpriteStateValueDocument(BooleanValue: null, NumberValue: null),
            },
            _ => new SpriteStateValueDocument(BooleanValue: null, NumberValue: null),
        };

    /// <summary>
    /// A set boolean takes precedence, so a document with both fields set round-trips as a bool.
    /// Otherwise the nullable float is returned, and a null document or an empty one gives null.
    /// </summary>
    private static object? MapSpriteStateValuePayload(SpriteStateValueDocument? value)
        => value?.BooleanValue is bool boolean
            ? boolean
            : value?.NumberValue;

    /// <summary>
    /// Shape persisted in each sidecar. When a sidecar lacks the trailing optional properties, they
    /// take the defaults shown here on deserialization. SpriteSheet is the part converted by the
    /// two mapping methods above.
    /// </summary>
    internal sealed record BootstrapAssetMetadata(
        string DisplayName,
        string Category,
        string AssetType,
        IReadOnlyList<string> Tags,
        string ThumbnailPath,
        string? LibraryType = null,
        string? SourceName = null,
        bool IsValidated = false,
        string? OptimizedFilePath = null,
        string? OptimizationProfile = null,
        long? OriginalFileSizeBytes = null,
        long? OptimizedFileSizeBytes = null,
        SpriteSheetMetadata? SpriteSheet = null);
}
