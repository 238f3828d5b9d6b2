/*
 * Records for a text-to-speech voice request, which carries no fields, and one voice option.
 */
namespace MeldeTro.Shared.Messages;

public sealed record TtsVoiceOptionDto(
    string Name,
    string Locale,
    string DisplayName,
    string Description,
    string Gender,
    string Provider,
    bool IsOnline);

public sealed record TtsVoicesQueryDto;
