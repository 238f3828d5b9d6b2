namespace MeldeTro.Shared.Messages;

/// <summary>
/// Команда: оптимизировать одну конкретную ассету проекта.
/// </summary>
/// <param name="ProjectId">Идентификатор проекта.</param>
/// <param name="AssetId">Идентификатор ассета проекта.</param>
public sealed record AssetOptimizeCommandDto(string ProjectId, string AssetId);

/// <summary>
/// Команда: оптимизировать все ассеты проекта.
/// </summary>
/// <param name="ProjectId">Идентификатор проекта.</param>
public sealed record AssetsOptimizeCommandDto(string ProjectId);

/// <summary>
/// Команда: запросить остановку/отмену текущей пакетной оптимизации проекта.
/// </summary>
public sealed record ProjectOptimizationStopCommandDto;

/// <summary>
/// Запрос: текущее состояние пакетной оптимизации ассетов проекта.
/// </summary>
/// <param name="ProjectId">Идентификатор проекта.</param>
public sealed record ProjectOptimizationStatusQueryDto(string ProjectId);
