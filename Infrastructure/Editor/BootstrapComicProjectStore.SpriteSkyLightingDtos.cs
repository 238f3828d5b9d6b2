/*
 * Declares private immutable records, nested in the static partial store class, that hold sprite,
 * sky and lighting settings. Every property is nullable, so an unset value stays null rather than
 * taking a type default, and only the class's other parts can reach these records.
 */
namespace MeldeTro.Infrastructure.Editor;

internal static partial class BootstrapComicProjectStore
{
    /// <summary>
    /// StateMachineParams maps each string key to one SpriteStateValueDto, and the dictionary
    /// itself may be null.
    /// </summary>
    private sealed record Sprite2DSettingsDto(
        string? InitialAnimation,
        bool? Billboard3D,
        bool? FlipX,
        bool? AutoFlipByDirection,
        bool? StateMachineEnabled,
        string? StateMachineInitialState,
        IReadOnlyDictionary<string, SpriteStateValueDto>? StateMachineParams);

    /// <summary>
    /// Two nullable slots let one value carry a boolean, a number, both or neither.
    /// </summary>
    private sealed record SpriteStateValueDto(
        bool? BooleanValue,
        float? NumberValue);

    private sealed record SceneSkySettingsDto(
        bool? Enabled,
        string? Preset,
        string? TopColorHex,
        string? HorizonColorHex,
        bool? SunEnabled,
        float? SunElevationDeg,
        float? SunAzimuthDeg,
        string? SunColorHex,
        bool? CloudsEnabled,
        float? CloudCoverage,
        float? CloudSpeed,
        bool? StarsEnabled,
        float? StarDensity,
        bool? AffectLighting);

    private sealed record SceneLightingSettingsDto(
        float? AmbientIntensity,
        float? HemisphereIntensity,
        float? DirectionalIntensity,
        float? Exposure);
}
