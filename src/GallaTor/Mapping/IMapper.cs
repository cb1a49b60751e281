namespace GallaTor.Mapping;

/// <summary>
/// Maps an object to another type. The library's caller registers its implementation.
/// </summary>
public interface IMapper
{
    /// <summary>
    /// Maps <paramref name="source"/> to a new <typeparamref name="TDestination"/>.
    /// </summary>
    TDestination Map<TDestination>(object? source);
}
