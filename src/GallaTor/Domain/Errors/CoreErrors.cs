/*
 * Builds application errors for failed repository operations; both overloads produce the code
 * "Core.Repository.SaveError" and differ only in whether the French message also names a primary
 * key.
 */
using GallaTor.Domain.Primitives;
using GallaTor.Domain.Repositories;

namespace GallaTor.Domain.Errors;

public static class CoreErrors
{
    public static class Repository
    {
        const string PREFIX = "Core.Repository";

        public static Erreur SaveError(RepositoryOperations op, string tableName)
        {
            return Erreur.CreateAppError($"{PREFIX}.{nameof(SaveError)}", $"L'opération de type '{op}' au niveau du repository a échoué (Table '{tableName}').");
        }

        public static Erreur SaveError(RepositoryOperations op, string tableName, string primaryKey)
        {
            // The key is quoted after the table name, so table Users and key 5 end the message
            // with (Table 'Users' - PK = '5').
            return Erreur.CreateAppError($"{PREFIX}.{nameof(SaveError)}", $"L'opération de type '{op}' au niveau du repository a échoué (Table '{tableName}' - PK = '{primaryKey}').");
        }
    }
}
