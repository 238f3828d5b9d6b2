namespace MeldeTro.Shared.Messages;

/// <summary>
/// Antwort auf das Laden/Oeffnen des gebuendelten Beispielprojekts.
/// </summary>
public sealed record ProjectExampleOpenResponseDto(
    bool Success,
    string? Message = null);
