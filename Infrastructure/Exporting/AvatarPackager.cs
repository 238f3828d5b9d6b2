namespace MeldeTro.Infrastructure.Exporting;

/// <summary>
/// Archivo de animacion a copiar al paquete del avatar como animations/&lt;DestinationFileName&gt;.
/// </summary>
public sealed record AnimationFileEntry(string SourcePath, string DestinationFileName);

/// <summary>
/// Empaqueta el avatar del proyecto: configuracion, modelo VRM, script del avatar (dist-avatar) y animaciones.
/// </summary>
public sealed class AvatarPackager
{
    public const string ConfigFileName = "avatar-config.json";
    public const string ModelFileName = "avatar.vrm";
    public const string AnimationsFolderName = "animations";

    /// <summary>
    /// Runs on the thread pool. Files with the same names are overwritten, other files already in
    /// outputFolder are left, and outputFolder is returned.
    /// </summary>
    public Task<string> PackageAsync(
        string outputFolder,
        string configJson,
        string vrmPath,
        string? avatarJsPath,
        List<AnimationFileEntry> animationFiles)
        => Task.Run(() =>
        {
            Directory.CreateDirectory(outputFolder);
            File.WriteAllText(Path.Combine(outputFolder, ConfigFileName), configJson);
            File.Copy(vrmPath, Path.Combine(outputFolder, ModelFileName), overwrite: true);
            if (avatarJsPath is not null)
            {
                // The script keeps its own file name and lands in the package root beside the
                // config and model.
                File.Copy(avatarJsPath, Path.Combine(outputFolder, Path.GetFileName(avatarJsPath)), overwrite: true);
            }

            // The animations folder is created only when at least one file is copied.
            if (animationFiles.Count > 0)
            {
                var animationsFolder = Path.Combine(outputFolder, AnimationsFolderName);
                Directory.CreateDirectory(animationsFolder);
                foreach (var animationFile in animationFiles)
                {
                    File.Copy(animationFile.SourcePath, Path.Combine(animationsFolder, animationFile.DestinationFileName), overwrite: true);
                }
            }

            return outputFolder;
        });
}
