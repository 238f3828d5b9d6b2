namespace MeldeTro.Shared.Messages;

/// <summary>
/// Запрос генерации превью для ассета.
/// </summary>
/// <param name="ProjectId">Идентификатор проекта.</param>
/// <param name="AssetId">Идентификатор ассета.</param>
/// <param name="SnapshotBase64Png">Снимок текущего рендера в формате base64 PNG.</param>
/// <param name="SnapshotWidth">Ширина снимка (если известна).</param>
/// <param name="SnapshotHeight">Высота снимка (если известна).</param>
public sealed record AssetThumbnailGenerateCommandDto(
    string ProjectId,
    string AssetId,
    string SnapshotBase64Png,
    int? SnapshotWidth = null,
    int? SnapshotHeight = null);

/// <summary>
/// Ответ генерации превью ассета.
/// </summary>
/// <param name="Success">Признак успешной генерации.</param>
/// <param name="ThumbnailPath">Путь к созданному превью.</param>
/// <param name="Width">Ширина превью.</param>
/// <param name="Height">Высота превью.</param>
/// <param name="Message">Сообщение (ошибка/диагностика).</param>
public sealed record AssetThumbnailGenerateResponseDto(
    bool Success,
    string ThumbnailPath,
    int Width,
    int Height,
    string? Message = null);
