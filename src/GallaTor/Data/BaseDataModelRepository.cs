using System.Globalization;

namespace GallaTor.Data;

/// <summary>
/// Builds the data models of a repository from the rows that it reads.
/// </summary>
/// <typeparam name="TDataModelKey">The type of the data model's key.</typeparam>
/// <typeparam name="TDataModel">The type of the data model.</typeparam>
public abstract class BaseDataModelRepository<TDataModelKey, TDataModel>
    where TDataModel : class
{
    /// <summary>
    /// Makes a data model from a Dapper row or from an entity: each value goes to the data model's property of the
    /// same name, converted to its type.
    /// </summary>
    /// <param name="row">The row or the entity.</param>
    /// <returns>The data model, or null when <paramref name="row"/> is null.</returns>
    protected TDataModel? BuildDataModel(object? row)
    {
        if (row is null)
        {
            return null;
        }

        var values = row as IDictionary<string, object?>
                     ?? row.GetType().GetProperties().ToDictionary(property => property.Name, property => property.GetValue(row));

        var dataModel = Activator.CreateInstance<TDataModel>();
        foreach (var (name, value) in values)
        {
            var property = typeof(TDataModel).GetProperty(name);
            if (property is null || !property.CanWrite)
            {
                continue;
            }

            var propertyType = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            property.SetValue(dataModel, value is null or DBNull ? null : Convert.ChangeType(value, propertyType, CultureInfo.InvariantCulture));
        }

        return dataModel;
    }

    /// <summary>
    /// Makes a data model from each row, in order.
    /// </summary>
    protected List<TDataModel> BuildDataModels(IEnumerable<object> rows)
    {
        return rows.Select(row => BuildDataModel(row)!).ToList();
    }
}
