namespace GallaTor.Domain.Repositories;

/// <summary>
/// A repository, registered by <c>SetupRepositories.RegisterRepositories</c> under its main interface.
/// </summary>
public interface IRepository
{
}

/// <summary>
/// The operations of a repository, as named in its errors.
/// </summary>
public enum RepositoryOperations
{
    Insert,
    Update,
    Delete
}
