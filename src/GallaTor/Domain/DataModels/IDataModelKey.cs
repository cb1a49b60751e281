namespace GallaTor.Domain.DataModels;

/// <summary>
/// The key of a data model.
/// </summary>
public interface IDataModelKey
{
}

/// <summary>
/// A data model, identified by a key of type <typeparamref name="TDataModelKey"/>.
/// </summary>
/// <typeparam name="TDataModelKey">The type of the key.</typeparam>
/// <typeparam name="TDataModel">The data model type itself.</typeparam>
public interface ITypedDataModel<TDataModelKey, TDataModel>
    where TDataModelKey : IDataModelKey
{
}
