namespace GallaTor.Domain.Primitives;

/// <summary>
/// An application error: its code and its message.
/// </summary>
/// <param name="Code">The code of the error.</param>
/// <param name="Message">The message of the error.</param>
public sealed record Erreur(string Code, string Message)
{
    /// <summary>
    /// Creates an application error.
    /// </summary>
    public static Erreur CreateAppError(string code, string message)
    {
        return new Erreur(code, message);
    }
}
