using System;
using System.Collections.Generic;

namespace MeldeTro.Shared.Messages;

/// <summary>
/// Shared Vector3 DTO used by native bridge messages.
/// </summary>
public sealed record Vector3Dto(float X, float Y, float Z);

/// <summary>
/// Shared Quaternion DTO used by native bridge messages.
/// </summary>
public sealed record QuaternionDto(float X, float Y, float Z, float W);

/// <summary>
/// Shared Transform DTO used by native bridge messages.
/// </summary>
public sealed record TransformDto(
    Vector3Dto Position,
    QuaternionDto Rotation,
    Vector3Dto Scale);

/// <summary>
/// Fired when the web shell has finished loading and is ready to accept host events.
/// </summary>
public sealed record WebReadyEventDto(
    string ShellVersion,
    string UserAgent,
    bool IsEmbeddedHost);

/// <summary>
/// Describes the host process that manages the native bridge.
/// </summary>
public sealed record HostReadyEventDto(
    string ApplicationName,
    string ApplicationVersion,
    string ProtocolVersion,
    IReadOnlyList<string> SupportedMessages);

/// <summary>
/// Generic acknowledgement returned by the native host.
/// </summary>
public sealed record OperationResponseDto(
    bool Success,
    string? Message = null);

/// <summary>
/// Requests recent project history from the native host.
/// </summary>
public sealed record RecentProjectsQueryDto(int? MaxCount = null);

/// <summary>
/// Represents a recent project reference.
/// </summary>
public sealed record RecentProjectEntryDto(
    string ProjectId,
    string Name,
    string ProjectRootPath,
    DateTimeOffset LastOpenedAtUtc);
