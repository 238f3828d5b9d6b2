/*
 * Holds optional script data for a scene node. Normalize trims the text fields and turns data that
 * carries no information into null.
 */
namespace MeldeTro.Domain.Scenes;

/// <summary>
/// RalbetixNode custom script data of a scene node.
/// </summary>
public sealed record RalbetixNodeProps(
    string? Tipo,
    bool Colision,
    string? Notas)
{
    public static RalbetixNodeProps? Normalize(RalbetixNodeProps? props)
    {
        if (props is null)
        {
            return null;
        }

        var tipo = string.IsNullOrWhiteSpace(props.Tipo) ? null : props.Tipo.Trim();
        var notas = string.IsNullOrWhiteSpace(props.Notas) ? null : props.Notas.Trim();
        // Null comes back when both texts are blank and Colision is false. For example, Tipo "  "
        // with Colision true stays non-null with Tipo null.
        return tipo is null && notas is null && !props.Colision
            ? null
            : new RalbetixNodeProps(tipo, props.Colision, notas);
    }
}
