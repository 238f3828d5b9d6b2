/*
 * Contract that installs a package from a file path and returns its manifest.
 */
namespace MeldeTro.Application.Assets;

public interface IAssetPackageInstaller
{
    Task<AssetPackageManifest> InstallAsync(string packagePath, CancellationToken cancellationToken = default);
}
