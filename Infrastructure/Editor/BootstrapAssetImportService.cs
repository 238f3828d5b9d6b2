/*
 * Copies a chosen file into a per-category folder under the project's Assets directory after
 * checking its extension against that category, and returns the copy's project-relative path with
 * its category and asset type. Import runs the whole flow: it resolves the category, picks a free
 * file name, copies the file, brings along companion files, writes metadata, hands the copy to the
 * glTF optimization service, and finally reports whichever of the plain or optimized copy exists.
 * Companion files are a textures folder and sibling images for .fbx and .dae, and the referenced
 * resources for .gltf and .glb. When a referenced glTF resource would collide with a different
 * file already in the folder, it is copied under a new name and the copied model's uri entries are
 * rewritten, including the JSON chunk inside a .glb. No state is kept between calls; everything
 * goes through the file system.
 */
namespace MeldeTro.Infrastructure.Editor;

internal static class BootstrapAssetImportService
{
    /// <summary>
    /// Inputs are checked in this order: blank root or path, then a missing source file, then the
    /// category, then the extension. The category folder is created before the extension check, so
    /// a rejected file can still leave an empty folder behind.
    /// </summary>
    public static BootstrapImportedAsset Import(string projectRoot, string sourceFilePath, string importCategory)
    {
        if (string.IsNullOrWhiteSpace(projectRoot))
        {
            throw new ArgumentException("Project root is required.", nameof(projectRoot));
        }

        if (string.IsNullOrWhiteSpace(sourceFilePath))
        {
            throw new ArgumentException("Source file path is required.", nameof(sourceFilePath));
        }

        if (!File.Exists(sourceFilePath))
        {
            throw new FileNotFoundException("The selected asset file does not exist.", sourceFilePath);
        }

        var definition = ResolveDefinition(importCategory);
        // For the props category and root "C:\proj" this is "C:\proj\Assets\Props".
        var destinationDirectory = Path.Combine(projectRoot, "Assets", definition.FolderName);
        Directory.CreateDirectory(destinationDirectory);

        var extension = Path.GetExtension(sourceFilePath);
        // The check ignores case, so "Chair.GLB" passes for props; a file with no extension gives
        // an empty string, which no category lists.
        if (!definition.AllowedExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
        {
            throw new InvalidOperationException($"The selected file '{sourceFilePath}' is not supported for '{importCategory}'.");
        }

        var fileName = Path.GetFileName(sourceFilePath);
        var destinationPath = EnsureUniqueDestinationPath(destinationDirectory, fileName);
        // The name was just chosen to be free, so with overwrite off a file that appeared in the
        // meantime makes Copy throw instead of being replaced.
        File.Copy(sourceFilePath, destinationPath, overwrite: false);
        // Companions must follow the main copy because renamed glTF resources are patched into the
        // copied file at destinationPath, never into the source.
        CopyCompanionFilesIfNeeded(sourceFilePath, destinationPath);

        // Taken from the destination, so a copy renamed to "chair-2.glb" is shown as "chair-2".
        var displayName = Path.GetFileNameWithoutExtension(destinationPath);
        WriteMetadata(destinationPath, definition, displayName);
        // Metadata is written before optimization and is keyed to the unoptimized destination
        // path.
        BootstrapGltfOptimizationService.TryOptimizeImportedAsset(destinationPath, definition.Category);

        var effectivePath = ResolveEffectiveAssetPath(destinationPath);
        // With root "C:\proj" and effective path "C:\proj\Assets\Props\chair.glb" this yields
        // "Assets/Props/chair.glb".
        var relativePath = Path.GetRelativePath(projectRoot, effectivePath).Replace('\\', '/');
        return new BootstrapImportedAsset(relativePath, definition.Category, definition.AssetType);
    }

    /// <summary>
    /// Trims and lowercases the input, so " Props " and "PROPS" both pick the props entry; any
    /// other value throws. In every entry FolderName and Category are the same capitalised word,
    /// and GetDefaultLibraryType and WriteMetadata compare that word exactly. Scenes share
    /// AssetType.Background with backgrounds, and sprites2d share AssetType.Prop with props.
    /// </summary>
    internal static ImportDefinition ResolveDefinition(string importCategory)
    {
        return importCategory.Trim().ToLowerInvariant() switch
        {
            "characters" => new ImportDefinition(
                "Characters",
                "Characters",
                MeldeTro.Domain.Assets.AssetType.Model3D,
                [".vrm", ".glb", ".gltf", ".fbx", ".dae"]),
            "props" => new ImportDefinition(
                "Props",
                "Props",
                MeldeTro.Domain.Assets.AssetType.Prop,
                [".glb", ".gltf", ".fbx", ".dae"]),
            "backgrounds" => new ImportDefinition(
                "Backgrounds",
                "Backgrounds",
                MeldeTro.Domain.Assets.AssetType.Background,
                [".glb", ".gltf", ".fbx", ".dae", ".png", ".jpg", ".jpeg", ".webp", ".svg", ".gif"]),
            "poses" => new ImportDefinition(
                "Poses",
                "Poses",
                MeldeTro.Domain.Assets.AssetType.Pose,
                [".json", ".vrma"]),
            "scenes" => new ImportDefinition(
                "Scenes",
                "Scenes",
                MeldeTro.Domain.Assets.AssetType.Background,
                [".json", ".zip"]),
            "animations" => new ImportDefinition(
                "Animations",
                "Animations",
                MeldeTro.Domain.Assets.AssetType.Animation,
                [".fbx", ".vrma", ".glb", ".gltf"]),
            "audio" => new ImportDefinition(
                "Audio",
                "Audio",
                MeldeTro.Domain.Assets.AssetType.Audio,
                [".mp3", ".wav", ".ogg"]),
            "video" => new ImportDefinition(
                "Video",
                "Video",
                MeldeTro.Domain.Assets.AssetType.Video,
                [".mp4", ".webm"]),
            "sprites2d" => new ImportDefinition(
                "Sprites2D",
                "Sprites2D",
                MeldeTro.Domain.Assets.AssetType.Prop,
                [".png", ".webp", ".gif"]),
            _ => throw new InvalidOperationException($"Import category '{importCategory}' is not supported.")
        };
    }

    /// <summary>
    /// Returns the plain name if it is free, otherwise the first free numbered variant: with
    /// "chair.glb" taken it tries "chair-2.glb", then "chair-3.glb", and so on.
    /// </summary>
    private static string EnsureUniqueDestinationPath(string directory, string fileName)
    {
        var baseName = Path.GetFileNameWithoutExtension(fileName);
        var extension = Path.GetExtension(fileName);
        var destinationPath = Path.Combine(directory, fileName);
        if (!File.Exists(destinationPath))
        {
            return destinationPath;
        }

        // Numbering starts at 2 so the unnumbered file counts as the first; after "chair-9999.glb"
        // is also taken the method throws.
        for (var suffix = 2; suffix < 10000; suffix++)
        {
            destinationPath = Path.Combine(directory, $"{baseName}-{suffix}{extension}");
            if (!File.Exists(destinationPath))
            {
                return destinationPath;
            }
        }

        throw new InvalidOperationException($"Could not determine a destination name for '{fileName}'.");
    }

    /// <summary>
    /// Returns the copy if it still exists; otherwise looks for an ".optimized" sibling, and falls
    /// back to the original path even when neither exists.
    /// </summary>
    private static string ResolveEffectiveAssetPath(string originalPath)
    {
        if (File.Exists(originalPath))
        {
            return originalPath;
        }

        var directory = Path.GetDirectoryName(originalPath) ?? string.Empty;
        var baseName = Path.GetFileNameWithoutExtension(originalPath);
        var extension = Path.GetExtension(originalPath);
        // For "Assets/Props/chair.glb" the sibling looked for is
        // "Assets/Props/chair.optimized.glb".
        var optimizedPath = Path.Combine(directory, $"{baseName}.optimized{extension}");
        return File.Exists(optimizedPath) ? optimizedPath : originalPath;
    }

    /// <summary>
    /// Chooses what to copy alongside the main file by its extension. For .gltf and .glb it copies
    /// each local uri resource into the same relative place, renaming on content clashes and then
    /// rewriting the copied model.
    /// </summary>
    private static void CopyCompanionFilesIfNeeded(string sourceFilePath, string destinationPath)
    {
        var sourceDirectory = Path.GetDirectoryName(sourceFilePath);
        var destinationDirectory = Path.GetDirectoryName(destinationPath);
        // GetDirectoryName returns null only for root paths, where there is no folder to copy from
        // or into.
        if (sourceDirectory is null || destinationDirectory is null)
        {
            return;
        }

        var extension = Path.GetExtension(sourceFilePath);
        if (string.Equals(extension, ".dae", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(extension, ".fbx", StringComparison.OrdinalIgnoreCase))
        {
            // Copies a "textures" folder next to the model, keeping any file already at the
            // destination.
            CopyDirectoryIfExists(
                Path.Combine(sourceDirectory, "textures"),
                Path.Combine(destinationDirectory, "textures"));

            if (string.Equals(extension, ".fbx", StringComparison.OrdinalIgnoreCase))
            {
                CopySiblingTextureFiles(sourceDirectory, destinationDirectory, Path.GetFileName(sourceFilePath));
            }

            return;
        }

        // Any other extension, such as .vrm, images or audio, brings no companion files.
        if (!string.Equals(extension, ".gltf", StringComparison.OrdinalIgnoreCase) &&
            !string.Equals(extension, ".glb", StringComparison.OrdinalIgnoreCase))
        {
            return;
        }

        // Keys are the unescaped uri text as CollectUriValues stored it; ReplaceUriValues
        // unescapes each uri again before looking it up, so both sides compare the same form.
        var renamedUris = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        foreach (var relativeResourcePath in EnumerateGltfResourcePaths(sourceFilePath))
        {
            var normalizedRelative = relativeResourcePath.Replace('/', Path.DirectorySeparatorChar);
            // GetFullPath collapses ".." segments, so a uri such as "../shared/a.png" resolves
            // outside the source folder and is skipped by the containment check.
            var sourceResource = Path.GetFullPath(Path.Combine(sourceDirectory, normalizedRelative));
            if (!IsWithinDirectory(sourceDirectory, sourceResource) || !File.Exists(sourceResource))
            {
                continue;
            }

            // The destination mirrors the uri's relative layout, so "textures/wood.png" lands in
            // "Assets/Props/textures/wood.png".
            var destinationResource = Path.GetFullPath(Path.Combine(destinationDirectory, normalizedRelative));
            if (!IsWithinDirectory(destinationDirectory, destinationResource))
            {
                continue;
            }

            // Un archivo con el mismo nombre de otro asset no se pisa: se copia con otro nombre y el modelo apunta a el.
            if (File.Exists(destinationResource) && !HaveSameContent(sourceResource, destinationResource))
            {
                // If "textures/wood.png" holds different bytes, the copy goes to
                // "textures/wood-2.png" and the mapping "textures/wood.png" to
                // "textures/wood-2.png" is recorded with forward slashes.
                destinationResource = EnsureUniqueDestinationPath(Path.GetDirectoryName(destinationResource)!, Path.GetFileName(destinationResource));
                renamedUris[relativeResourcePath] = Path.GetRelativePath(destinationDirectory, destinationResource).Replace('\\', '/');
            }

            var resourceDirectory = Path.GetDirectoryName(destinationResource);
            if (!string.IsNullOrWhiteSpace(resourceDirectory))
            {
                Directory.CreateDirectory(resourceDirectory);
            }

            // Overwriting is reached only when the target is absent, byte-identical, or a freshly
            // chosen free name, so no different file is lost.
            File.Copy(sourceResource, destinationResource, overwrite: true);
        }

        // The model is rewritten only when at least one resource was renamed.
        if (renamedUris.Count > 0)
        {
            RewriteGltfResourceUris(destinationPath, renamedUris);
        }
    }

    /// <summary>
    /// The length check runs first, so files of different size are never read; equal sizes load
    /// both files fully into memory for the byte comparison.
    /// </summary>
    private static bool HaveSameContent(string firstPath, string secondPath)
    {
        return new FileInfo(firstPath).Length == new FileInfo(secondPath).Length
            && File.ReadAllBytes(firstPath).SequenceEqual(File.ReadAllBytes(secondPath));
    }

    /// <summary>
    /// Cambia en el JSON de un .gltf o .glb las uri de recursos renombrados al copiarlos.
    /// </summary>
    internal static void RewriteGltfResourceUris(string filePath, IReadOnlyDictionary<string, string> renamedUris)
    {
        // A .glb keeps its JSON in a binary chunk; a .gltf is the JSON text itself.
        var isGlb = string.Equals(Path.GetExtension(filePath), ".glb", StringComparison.OrdinalIgnoreCase);
        var root = System.Text.Json.Nodes.JsonNode.Parse(isGlb ? ReadGlbJsonChunk(filePath)! : File.ReadAllText(filePath));
        ReplaceUriValues(root, renamedUris);
        var json = root!.ToJsonString();
        if (!isGlb)
        {
            File.WriteAllText(filePath, json);
            return;
        }

        // GLB: cabecera, chunk JSON (relleno con espacios a multiplo de 4) y el resto de chunks tal cual.
        var bytes = File.ReadAllBytes(filePath);
        // 20 is the 12-byte file header plus the 8-byte chunk header, and offset 12 holds the
        // length of the first chunk, so restStart is where the following chunks begin; they are
        // copied unchanged.
        var restStart = 20 + BitConverter.ToInt32(bytes, 12);
        var jsonBytes = System.Text.Encoding.UTF8.GetBytes(json);
        // Rounds up to a multiple of 4: 101 bytes of JSON give 104, and 3 spaces are added.
        var paddedLength = (jsonBytes.Length + 3) / 4 * 4;
        // The whole file is already in memory, so truncating it with File.Create loses nothing.
        using var writer = new BinaryWriter(File.Create(filePath));
        // The first 8 bytes, magic value and version, are kept as they were.
        writer.Write(bytes, 0, 8);
        // New total length: a 500-byte file whose first chunk is 80 bytes has restStart 100 and
        // 400 trailing bytes, so 104 bytes of new JSON give 20 + 104 + 400 = 524.
        writer.Write(20 + paddedLength + bytes.Length - restStart);
        writer.Write(paddedLength);
        // Bytes 16 to 19, the first chunk's type, are kept.
        writer.Write(bytes, 16, 4);
        writer.Write(jsonBytes);
        writer.Write(Enumerable.Repeat((byte)' ', paddedLength - jsonBytes.Length).ToArray());
        writer.Write(bytes, restStart, bytes.Length - restStart);
    }

    /// <summary>
    /// Walks the parsed JSON tree and replaces any "uri" string (key matched ignoring case) whose
    /// unescaped value is a key of renamedUris; other values are left untouched.
    /// </summary>
    private static void ReplaceUriValues(System.Text.Json.Nodes.JsonNode? node, IReadOnlyDictionary<string, string> renamedUris)
    {
        switch (node)
        {
            case System.Text.Json.Nodes.JsonObject obj:
                // ToList takes a snapshot because assigning into obj while enumerating it directly
                // would throw.
                foreach (var property in obj.ToList())
                {
                    if (string.Equals(property.Key, "uri", StringComparison.OrdinalIgnoreCase)
                        && property.Value is System.Text.Json.Nodes.JsonValue value
                        && value.TryGetValue<string>(out var uri)
                        && renamedUris.TryGetValue(Uri.UnescapeDataString(uri), out var renamed))
                    {
                        // The new value is stored unescaped, as it was recorded in renamedUris.
                        obj[property.Key] = renamed;
                        continue;
                    }

                    // Other properties are searched recursively; scalar values match no case and
                    // stop there.
                    ReplaceUriValues(property.Value, renamedUris);
                }
                break;
            case System.Text.Json.Nodes.JsonArray array:
                foreach (var item in array)
                {
                    ReplaceUriValues(item, renamedUris);
                }
                break;
        }
    }

    /// <summary>
    /// Accepts the candidate when its path relative to the directory neither is nor starts with
    /// "..": with directory "C:\a", "C:\a\t\x.png" passes and "C:\a\..\b\x.png" fails.
    /// </summary>
    private static bool IsWithinDirectory(string directory, string candidatePath)
    {
        var relative = Path.GetRelativePath(Path.GetFullPath(directory), Path.GetFullPath(candidatePath));
        // When the two paths have different roots, GetRelativePath returns the candidate's full
        // rooted path, which the last check rejects.
        return relative != ".."
            && !relative.StartsWith(".." + Path.DirectorySeparatorChar, StringComparison.Ordinal)
            && !relative.StartsWith(".." + Path.AltDirectorySeparatorChar, StringComparison.Ordinal)
            && !Path.IsPathRooted(relative);
    }

    /// <summary>
    /// Copies the whole tree under sourceDirectory, creating subfolders as needed; a missing source
    /// folder is simply skipped.
    /// </summary>
    private static void CopyDirectoryIfExists(string sourceDirectory, string destinationDirectory)
    {
        if (!Directory.Exists(sourceDirectory))
        {
            return;
        }

        foreach (var sourceFile in Directory.EnumerateFiles(sourceDirectory, "*", SearchOption.AllDirectories))
        {
            var relativePath = Path.GetRelativePath(sourceDirectory, sourceFile);
            var destinationFile = Path.Combine(destinationDirectory, relativePath);
            var destinationFileDirectory = Path.GetDirectoryName(destinationFile);
            if (!string.IsNullOrWhiteSpace(destinationFileDirectory))
            {
                Directory.CreateDirectory(destinationFileDirectory);
            }

            // Existing files are kept, so a texture with the same name from an earlier import is
            // not replaced.
            if (!File.Exists(destinationFile))
            {
                File.Copy(sourceFile, destinationFile);
            }
        }
    }

    /// <summary>
    /// Copies top-level image files next to an .fbx, skipping the model itself and any name already
    /// present at the destination.
    /// </summary>
    private static void CopySiblingTextureFiles(string sourceDirectory, string destinationDirectory, string primaryFileName)
    {
        foreach (var sourceFile in Directory.EnumerateFiles(sourceDirectory, "*", SearchOption.TopDirectoryOnly))
        {
            var fileName = Path.GetFileName(sourceFile);
            if (string.Equals(fileName, primaryFileName, StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            if (!IsTextureExtension(Path.GetExtension(fileName)))
            {
                continue;
            }

            if (!File.Exists(Path.Combine(destinationDirectory, fileName)))
            {
                File.Copy(sourceFile, Path.Combine(destinationDirectory, fileName));
            }
        }
    }

    /// <summary>
    /// This list differs from IsImageExtension: it adds .bmp, .tga, .tif and .tiff and leaves out
    /// .svg and .gif.
    /// </summary>
    private static bool IsTextureExtension(string extension)
    {
        return extension.Equals(".png", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".webp", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".bmp", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".tga", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".tif", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".tiff", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Collects the distinct local uri values from the model's JSON, whether from a .gltf or from
    /// the JSON chunk of a .glb.
    /// </summary>
    private static List<string> EnumerateGltfResourcePaths(string filePath)
    {
        try
        {
            var jsonContent = string.Equals(Path.GetExtension(filePath), ".glb", StringComparison.OrdinalIgnoreCase)
                ? ReadGlbJsonChunk(filePath)
                : File.ReadAllText(filePath);
            if (string.IsNullOrWhiteSpace(jsonContent))
            {
                throw new InvalidDataException("El archivo no contiene un chunk JSON de glTF.");
            }

            using var document = System.Text.Json.JsonDocument.Parse(jsonContent);
            // The set ignores case, so "Tex.png" and "tex.png" yield a single entry.
            var paths = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            CollectUriValues(document.RootElement, paths);
            return paths.ToList();
        }
        catch
        {
            // Any failure, whether unreadable file, invalid JSON or no JSON chunk, falls back to a
            // same-named .bin beside the model if one exists, otherwise to no resources.
            var binPath = Path.ChangeExtension(filePath, ".bin");
            return File.Exists(binPath)
                ? [Path.GetFileName(binPath)]
                : [];
        }
    }

    /// <summary>
    /// Returns the JSON chunk of a binary model as text, or null when the file is not recognised or
    /// has no such chunk.
    /// </summary>
    private static string? ReadGlbJsonChunk(string filePath)
    {
        using var stream = File.OpenRead(filePath);
        using var reader = new BinaryReader(stream);
        // Files under 12 bytes, or whose first 4 bytes differ from the expected magic value, yield
        // null.
        if (stream.Length < 12 || reader.ReadUInt32() != 0x46546C67)
        {
            return null;
        }

        // Skips the version and total-length fields of the header.
        _ = reader.ReadUInt32();
        _ = reader.ReadUInt32();

        // Walks chunk headers while at least 8 bytes remain, returning the first chunk whose type
        // matches the constant.
        while (stream.Length - stream.Position >= 8)
        {
            var chunkLength = reader.ReadUInt32();
            var chunkType = reader.ReadUInt32();
            if (chunkType == 0x4E4F534A)
            {
                var chunk = reader.ReadBytes((int)chunkLength);
                return System.Text.Encoding.UTF8.GetString(chunk);
            }

            // Other chunks are skipped by seeking past their payload.
            stream.Seek(chunkLength, SeekOrigin.Current);
        }

        // Null here makes EnumerateGltfResourcePaths throw and take its .bin fallback.
        return null;
    }

    /// <summary>
    /// Gives tests access to the private resource enumeration without changing it.
    /// </summary>
    internal static IReadOnlyList<string> EnumerateGltfResourcePathsForTesting(string gltfFilePath)
    {
        return EnumerateGltfResourcePaths(gltfFilePath);
    }

    /// <summary>
    /// Recursively adds every local "uri" string found anywhere in the document, with keys matched
    /// ignoring case.
    /// </summary>
    private static void CollectUriValues(System.Text.Json.JsonElement element, ISet<string> paths)
    {
        switch (element.ValueKind)
        {
            case System.Text.Json.JsonValueKind.Object:
                foreach (var property in element.EnumerateObject())
                {
                    if (string.Equals(property.Name, "uri", StringComparison.OrdinalIgnoreCase) &&
                        property.Value.ValueKind == System.Text.Json.JsonValueKind.String)
                    {
                        var value = property.Value.GetString();
                        if (IsLocalResourcePath(value))
                        {
                            // Percent-escapes are decoded, so "my%20tex.png" is stored as "my
                            // tex.png", the form used for file lookups.
                            paths.Add(Uri.UnescapeDataString(value!));
                        }
                    }

                    CollectUriValues(property.Value, paths);
                }
                break;
            case System.Text.Json.JsonValueKind.Array:
                foreach (var item in element.EnumerateArray())
                {
                    CollectUriValues(item, paths);
                }
                break;
        }
    }

    /// <summary>
    /// A uri is local unless it is blank, an embedded data: uri, an http or https address, or a
    /// rooted path.
    /// </summary>
    private static bool IsLocalResourcePath(string? value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return false;
        }

        if (value.StartsWith("data:", StringComparison.OrdinalIgnoreCase) ||
            value.StartsWith("http://", StringComparison.OrdinalIgnoreCase) ||
            value.StartsWith("https://", StringComparison.OrdinalIgnoreCase) ||
            Path.IsPathRooted(value))
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Builds the asset's metadata and stores it through BootstrapAssetMetadataStore. Tags hold one
    /// entry such as "imported:props"; image files name themselves as their thumbnail; SourceName
    /// is set only for the Characters category.
    /// </summary>
    private static void WriteMetadata(string destinationPath, ImportDefinition definition, string displayName)
    {
        var extension = Path.GetExtension(destinationPath);
        var metadata = new BootstrapAssetMetadataStore.BootstrapAssetMetadata(
            DisplayName: displayName,
            Category: definition.Category,
            AssetType: definition.AssetType.ToString(),
            Tags: [$"imported:{definition.Category.ToLowerInvariant()}"],
            ThumbnailPath: IsImageExtension(extension) ? Path.GetFileName(destinationPath) : null,
            LibraryType: GetDefaultLibraryType(definition.Category),
            SourceName: definition.Category == "Characters" ? "Importado" : null);

        BootstrapAssetMetadataStore.Write(destinationPath, metadata);
    }

    private static bool IsImageExtension(string extension)
    {
        return extension.Equals(".png", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".jpg", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".jpeg", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".webp", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".svg", StringComparison.OrdinalIgnoreCase)
            || extension.Equals(".gif", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Matches the category exactly and case-sensitively; only Characters, Props and Backgrounds
    /// get a library type, and every other category gets null.
    /// </summary>
    private static string? GetDefaultLibraryType(string category)
    {
        return category switch
        {
            "Characters" => "General",
            "Props" => "General",
            "Backgrounds" => "Escena",
            _ => null
        };
    }

    /// <summary>
    /// FolderName names the subfolder under Assets, Category is the label written to metadata and
    /// returned, and AllowedExtensions are compared ignoring case.
    /// </summary>
    internal sealed record ImportDefinition(
        string FolderName,
        string Category,
        MeldeTro.Domain.Assets.AssetType AssetType,
        IReadOnlyList<string> AllowedExtensions);

    /// <summary>
    /// RelativePath is relative to the project root and always uses forward slashes.
    /// </summary>
    internal sealed record BootstrapImportedAsset(string RelativePath, string Category, MeldeTro.Domain.Assets.AssetType AssetType);
}
