using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace MeldeTro.Shared.Messages;

/// <summary>
/// Retorno do editor ao salvar MP4 do loop da animação (operação de arquivo; repassada ao runtime pela WebApp).
/// </summary>
public sealed record ScreensaverVideoSaveResponseDto(
    bool Success,
    [property: JsonPropertyName("filePath")] string? FilePath = null,
    [property: JsonPropertyName("message")] string? Message = null);

/// <summary>
/// Comando de abertura de projeto (WebApp → runtime).
/// Caminho do arquivo no processo runtime.
/// </summary>
public sealed record ProjectOpenCommandDto(string ProjectPath);

/// <summary>
/// Evento de confirmação de abertura de projeto (runtime → WebApp → editor).
/// </summary>
public sealed record ProjectOpenedEventDto(
    string ProjectId,
    string Name,
    int PageCount,
    int PanelCount,
    string FormatVersion);

/// <summary>
/// Comando de salvamento do projeto ativo.
/// </summary>
public sealed record ProjectSaveCommandDto(
    string ProjectId,
    IReadOnlyList<NodeObjectPathOverrideDto>? ObjectPathOverrides = null,
    IReadOnlyList<NodeSensorOverrideDto>? SensorOverrides = null,
    SceneComicDraftPersistenceDto? SceneComicDraft = null,
    IReadOnlyList<SceneComicDraftLibraryEntryDto>? SceneComicDraftLibrary = null);

/// <summary>
/// Override de ObjectPath de um nó (para salvar persistência).
/// </summary>
public sealed record NodeObjectPathOverrideDto(
    string PageId,
    string PanelId,
    string NodeId,
    ObjectPathDto ObjectPath);

/// <summary>
/// Override de sensores de um nó (para salvar persistência).
/// </summary>
public sealed record NodeSensorOverrideDto(
    string PageId,
    string PanelId,
    string NodeId,
    IReadOnlyList<ProximitySensorDto> Sensors);

/// <summary>
/// Evento de confirmação de salvamento do projeto (runtime → WebApp → editor).
/// </summary>
public sealed record ProjectSavedEventDto(
    string ProjectId,
    string ProjectRootPath,
    DateTimeOffset SavedAtUtc);
