/*
 * Keeps a list of recently opened projects in one indented JSON file, stored in an app data folder
 * unless the constructor is given a path. GetRecentAsync reads the file, drops unusable entries,
 * sorts newest first and keeps ten. TrackAsync and RemoveAsync read through GetRecentAsync, change
 * the list and rewrite the whole file. Read failures give an empty list and write failures are
 * swallowed, so callers never see I/O exceptions. Each method does its work synchronously before
 * returning a completed task.
 */
using System.Text.Json;
using MeldeTro.Application.Projects;
using MeldeTro.Domain.Common.Identifiers;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace MeldeTro.Infrastructure.Editor;

internal sealed class BootstrapRecentProjectsStore : IRecentProjectsService
{
    /// <summary>
    /// Web defaults write camelCase property names and read them case-insensitively.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web)
    {
        WriteIndented = true
    };

    private readonly string _storageFilePath;

    public BootstrapRecentProjectsStore(string? storageFilePath = null)
    {
        _storageFilePath = storageFilePath ?? Path.Combine(ResolveAppDataDirectory(), "recent-projects.json");
    }

    internal static string ResolveAppDataDirectory()
    {
        // A non-blank environment value replaces the per-user local application data folder.
        var overridePath = Environment.GetEnvironmentVariable("MELDETRO_APP_DATA_DIRECTORY");
        if (!string.IsNullOrWhiteSpace(overridePath))
        {
            return overridePath;
        }

        return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "MeldeTro");
    }

    public Task<IReadOnlyList<RecentProjectEntry>> GetRecentAsync(CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();

        if (!File.Exists(_storageFilePath))
        {
            return Task.FromResult<IReadOnlyList<RecentProjectEntry>>(Array.Empty<RecentProjectEntry>());
        }

        try
        {
            var json = File.ReadAllText(_storageFilePath);
            // A file holding only the JSON literal null deserializes to null, which becomes an
            // empty list here.
            var items = JsonSerializer.Deserialize<List<RecentProjectEntryDto>>(json, JsonOptions) ?? [];
            // Entries whose id is not a Guid are skipped, a missing name becomes "Proyecto", and a
            // missing or blank root path drops the entry.
            var entries = items
                .Where(item => Guid.TryParse(item.ProjectId, out _))
                .Select(item => new RecentProjectEntry(
                    new ProjectId(Guid.Parse(item.ProjectId!)),
                    item.Name ?? "Proyecto",
                    item.ProjectRootPath ?? string.Empty,
                    item.LastOpenedAtUtc))
                .Where(item => !string.IsNullOrWhiteSpace(item.ProjectRootPath))
                .OrderByDescending(item => item.LastOpenedAtUtc)
                .Take(10)
                .ToList();

            return Task.FromResult<IReadOnlyList<RecentProjectEntry>>(entries);
        }
        catch
        {
            // Malformed JSON or an unreadable file is treated as having no recent projects.
            return Task.FromResult<IReadOnlyList<RecentProjectEntry>>(Array.Empty<RecentProjectEntry>());
        }
    }

    public async Task TrackAsync(RecentProjectEntry entry, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // A corrupt file reads as empty, so tracking then overwrites it with just the new entry.
        var items = (await GetRecentAsync(cancellationToken)).ToList();
        // Matching on id or on case-insensitive path makes reopening a project replace its old
        // entry rather than add a duplicate.
        items.RemoveAll(item =>
            item.ProjectId == entry.ProjectId ||
            string.Equals(item.ProjectRootPath, entry.ProjectRootPath, StringComparison.OrdinalIgnoreCase));

        // The later sort by LastOpenedAtUtc decides the final order, so an entry with an older
        // timestamp can land below others or fall past the ten-item cap.
        items.Insert(0, entry);

        // Any failure creating the folder or writing the file is ignored, and the list stays as it
        // was on disk.
        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_storageFilePath)!);
            var dtos = items
                .OrderByDescending(item => item.LastOpenedAtUtc)
                .Take(10)
                .Select(item => new RecentProjectEntryDto(
                    item.ProjectId.ToString(),
                    item.Name,
                    item.ProjectRootPath,
                    item.LastOpenedAtUtc))
                .ToList();
            var json = JsonSerializer.Serialize(dtos, JsonOptions);
            File.WriteAllText(_storageFilePath, json);
        }
        catch
        {
        }
    }

    public async Task RemoveAsync(ProjectId projectId, CancellationToken cancellationToken = default)
    {
        cancellationToken.ThrowIfCancellationRequested();
        // The list read here is already capped at ten, and an unknown id rewrites the file with
        // only the cleaned entries.
        var items = (await GetRecentAsync(cancellationToken))
            .Where(item => item.ProjectId != projectId)
            .Select(item => new RecentProjectEntryDto(
                item.ProjectId.ToString(),
                item.Name,
                item.ProjectRootPath,
                item.LastOpenedAtUtc))
            .ToList();

        try
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_storageFilePath)!);
            var json = JsonSerializer.Serialize(items, JsonOptions);
            File.WriteAllText(_storageFilePath, json);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Nullable strings let partial or hand-edited JSON still deserialize, and invalid values are
    /// filtered when read back.
    /// </summary>
    private sealed record RecentProjectEntryDto(
        string? ProjectId,
        string? Name,
        string? ProjectRootPath,
        DateTimeOffset LastOpenedAtUtc);
}
