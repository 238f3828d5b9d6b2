using System.Text.Json.Serialization;

namespace MeldeTro.Shared.Messages;

/// <summary>
/// DTO para transferir metadatos de un prop.
/// </summary>
public sealed record RalbetixPropsDto(string Tipo, bool Colision, string Notas);
