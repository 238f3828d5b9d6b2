/*
 * Contract that validates a scene snapshot and returns a validation report.
 */
namespace MeldeTro.Application.Scenes;

public interface ISceneValidationService
{
    Task<SceneValidationReport> ValidateAsync(SceneSnapshot scene, CancellationToken cancellationToken = default);
}
