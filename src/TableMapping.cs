using System.Diagnostics.CodeAnalysis;
using System.Dynamic;
using System.Reflection;
using GallaTor.Domain.Entities;
using GallaTor.Extensions;

namespace GallaTor.Data.Repositories;

/// <summary>
/// Maps an entity of <typeparamref name="TEntity"/> type.
/// </summary>
/// <remarks>
/// <para>Automatically map public properties minus all base class properties.</para>
/// <para>Will ignore properties annoted with <see href="FieldIgnoredAttribute"/> attribute.</para>
/// <para>For automatic key handling with update and delete queries, map the primary key before calling <see cref="BuildMapping"/> method.</para>
/// </remarks>
/// <typeparam name="TEntity">Entity type to map.</typeparam>
/// <typeparam name="TEntityKey">Entity key type to map.</typeparam>
sealed public class TableMapping<TEntity, TEntityKey> where TEntity : IEntity where TEntityKey : IEntityKey
{
    /// <summary>
    /// Parameter prefix for Dapper queries.
    /// </summary>
    private const string PARAMPREFIX = "p_";

    /// <summary>
    /// Table name corresponding to typed entity.
    /// </summary>
    private readonly string _tableName;

    /// <summary>
    /// Primary key property names to map.
    /// </summary>
    private SortedSet<string>? _pkFieldMapping;

    /// <summary>
    /// Property names to map.
    /// </summary>
    private SortedSet<string>? _fieldMapping;

    /// <summary>
    /// Has update tracking.
    /// </summary>
    private bool _hasUpdateTracking;

    /// <summary>
    /// SQL command text to perform <c>SELECT</c> all records from table.
    /// </summary>
    private string? _sqlSelectAll;

    /// <summary>
    /// SQL command text to perform <c>SELECT</c> a specific record by <see cref="IPkAware"/> from table.
    /// </summary>
    private string? _sqlSelectById;

    /// <summary>
    /// SQL command text to perform <c>DELETE</c> a specific record by <see cref="IPkAware"/> from table.
    /// </summary>
    private string? _sqlDelete;

    /// <summary>
    /// SQL command text to perform <c>INSERT</c> a record in the table.
    /// </summary>
    private Dictionary<SqlOutputMode, string>? _sqlInsert;

    /// <summary>
    /// SQL command text to perform <c>INSERT</c> a record in the table, column to insert as <see cref="IPkAware"/> field(s) to be inserted manually.
    /// </summary>
    private Dictionary<SqlOutputMode, string>? _sqlInsertWithPk;

    /// <summary>
    /// SQL command text to perform <c>UPDATE</c> a record in the table by <see cref="IPkAware"/>.
    /// </summary>
    private Dictionary<SqlOutputMode, string>? _sqlUpdate;

    /// <summary>
    /// Initializes a new instance of the <see cref="TableMapping{TEntity, TEntityKey}"/> class.
    /// </summary>
    /// <param name="tableName">Table name of <typeparamref name="TEntity"/> type.</param>
    /// <exception cref="ArgumentNullException">If <paramref name="tableName"/> is null, empty or white space.</exception>
    public TableMapping(string tableName)
    {
        if (string.IsNullOrWhiteSpace(tableName))
        {
            throw new ArgumentNullException(nameof(tableName));
        }

        _tableName = tableName;

        BuildCompleted = false;

        ContainsOnlyPkFields = false;
    }

    /// <summary>
    /// Returns <c>true</c> if type to be mapped contains only <see cref="IEntityKey"/> properties.
    /// </summary>
    /// <remarks>
    /// <para>Use special SQL to execute insert.</para>
    /// <para>Insert with primary key not supported.</para>
    /// <para>Update not support.</para>
    /// </remarks>
    public bool ContainsOnlyPkFields { get; private set; }

    /// <summary>
    /// Gets or sets a value indicating whether use <see cref="BuildMapping"/> method as been completed and mapping is now readable.
    /// </summary>
    [MemberNotNull(nameof(_pkFieldMapping))]
    [MemberNotNull(nameof(_fieldMapping))]
    [MemberNotNull(nameof(_sqlSelectAll))]
    [MemberNotNull(nameof(_sqlSelectById))]
    [MemberNotNull(nameof(_sqlDelete))]
    [MemberNotNull(nameof(_sqlInsert))]
    [MemberNotNull(nameof(_sqlInsertWithPk))]
    [MemberNotNull(nameof(_sqlUpdate))]
    private bool BuildCompleted { get; set; }

    /// <summary>
    /// Build mapping from <typeparamref name="TEntity"/>, must be called before any other instance method or no query will be built.
    /// </summary>
    public void BuildMapping()
    {
        // Key columns are read first and checked at once, so a key type with no mapped public
        // property fails here before any SQL text is built.
        _pkFieldMapping = BuildSet(typeof(TEntityKey));
        CheckPkFields();

        // Only properties declared on the entity type itself are taken; inherited ones and the
        // four tracking columns are left out, and tracking is handled separately through the flag
        // on the next line.
        _fieldMapping = BuildSet(typeof(TEntity));
        _hasUpdateTracking = typeof(TEntity).IsAssignableTo(typeof(IUpdateTrackingEntity));

        // An entity with no own column beyond its key gets an insert that writes the key columns
        // only, no key-only output mode, and no update command at all.
        ContainsOnlyPkFields = _fieldMapping.Count is 0;

        var sqlWhere = GenerateSql_Where();

        _sqlSelectAll = $"SELECT * FROM {_tableName};";

        var sqlSelectById = $@"SELECT * 
                             FROM {_tableName}
                             WHERE {sqlWhere};";
        _sqlSelectById = sqlSelectById.Flatten();

        var sqlDelete = $@"DELETE FROM {_tableName}
                             WHERE {sqlWhere};";
        _sqlDelete = sqlDelete.Flatten();

        _sqlInsert = [];
        // For a key-only table the plain insert has to carry the key values, so it reuses the
        // with-key generator; that is why no PrimaryKey entry exists in this branch and GetInsert
        // rejects that mode.
        if (ContainsOnlyPkFields)
        {
            _sqlInsert.Add(SqlOutputMode.None, GenerateSqlInsertWithPk(_fieldMapping, _pkFieldMapping, SqlOutputMode.None));
            _sqlInsert.Add(SqlOutputMode.Record, GenerateSqlInsertWithPk(_fieldMapping, _pkFieldMapping, SqlOutputMode.Record));
        }
        else
        {
            _sqlInsert.Add(SqlOutputMode.None, GenerateSqlInsert(_fieldMapping, _pkFieldMapping, SqlOutputMode.None));
            _sqlInsert.Add(SqlOutputMode.PrimaryKey, GenerateSqlInsert(_fieldMapping, _pkFieldMapping, SqlOutputMode.PrimaryKey));
            _sqlInsert.Add(SqlOutputMode.Record, GenerateSqlInsert(_fieldMapping, _pkFieldMapping, SqlOutputMode.Record));
        }

        // Entries exist only for None and Record; the getters that read this map reject PrimaryKey
        // before the lookup, since the caller already supplies the key.
        _sqlInsertWithPk = new()
        {
            { SqlOutputMode.None, GenerateSqlInsertWithPk(_fieldMapping, _pkFieldMapping, SqlOutputMode.None) },
            { SqlOutputMode.Record, GenerateSqlInsertWithPk(_fieldMapping, _pkFieldMapping, SqlOutputMode.Record) },
        };

        _sqlUpdate = [];
        if (ContainsOnlyPkFields is false)
        {
            _sqlUpdate.Add(SqlOutputMode.None, GenerateSqlUpdate(_fieldMapping, sqlWhere, SqlOutputMode.None));
            _sqlUpdate.Add(SqlOutputMode.Record, GenerateSqlUpdate(_fieldMapping, sqlWhere, SqlOutputMode.Record));
        }

        // Set last so that a failure in any step above leaves the mapping unreadable and every
        // getter keeps throwing.
        BuildCompleted = true;
    }

    /// <summary>
    /// Get query info with <c>SELECT *</c> query with no parameters.
    /// </summary>
    /// <exception cref="InvalidOperationException">Call <see cref="BuildMapping"/> method before calling this method.</exception>
    public SqlQueryInfo GetSelectAll()
    {
#pragma warning disable 8481
        // The nullable warning is silenced because BuildCompleted is a plain property; its
        // MemberNotNull attributes let the compiler treat the cached texts as set after this
        // check.
        if (BuildCompleted is false)
        {
            throw new InvalidOperationException(CB_Data_Repositories
                    .TableMapping_BuildNotCompleted_Exception
                    .ToFormatInvariant($"GetSelectAll()"));
        }
#pragma warning restore 8481

        return new(_sqlSelectAll);
    }

    /// <summary>
    /// Get query info with <c>SELECT</c> query with where by <paramref name="id"/> as parameters.
    /// </summary>
    /// <exception cref="InvalidOperationException">Call <see cref="BuildMapping"/> method before calling this method.</exception>
    public SqlQueryInfo GetSelectById(TEntityKey id)
    {
#pragma warning disable 8481
        if (BuildCompleted is false)
        {
            throw new InvalidOperationException(CB_Data_Repositories
                    .TableMapping_BuildNotCompleted_Exception
                    .ToFormatInvariant($"GetSelectById()"));
        }
#pragma warning restore 8481

        ArgumentNullException.ThrowIfNull(id);

        return new(_sqlSelectById, BuildParameters(id));
    }

    /// <summary>
    /// Get query info with <c>DELETE</c> query where by <paramref name="id"/> as parameters.
    /// </summary>
    /// <exception cref="InvalidOperationException">Call <see cref="BuildMapping"/> method before calling this method.</exception>
    public SqlQueryInfo GetDelete(TEntityKey id)
    {
#pragma warning disable 8481
        if (BuildCompleted is false)
        {
            throw new InvalidOperationException(CB_Data_Repositories
                    .TableMapping_BuildNotCompleted_Exception
                    .ToFormatInvariant($"GetDelete()"));
        }
#pragma warning restore 8481

        ArgumentNullException.ThrowIfNull(id);

        return new(_sqlDelete, BuildParameters(id));
    }

    /// <summary>
    /// Get query info with <c>INSERT</c> query with <paramref name="entity"/> as parameters.
    /// </summary>
    /// <exception cref="NotSupportedException">if data model contains only primary keys.</exception>
    /// <exception cref="InvalidOperationException">Call <see cref="BuildMapping"/> method before calling this method.</exception>
    public SqlQueryInfo GetInsert(TEntity entity, SqlOutputMode sqlOutputMode)
    {
#pragma warning disable 8481
        if (BuildCompleted is false)
        {
            throw new InvalidOperationException(CB_Data_Repositories
                    .TableMapping_BuildNotCompleted_Exception
                    .ToFormatInvariant($"GetInsert()"));
        }
#pragma warning restore 8481

        ArgumentNullException.ThrowIfNull(entity);

        object dataToUpdate;
        if (ContainsOnlyPkFields)
        {
            if (sqlOutputMode is SqlOutputMode.PrimaryKey)
            {
                throw new NotSupportedException(CB_Data_Repositories.TableMapping_Insert_PrimaryKeyOutput_NotSupported);
            }

            // A key-only insert binds the key values, because the command it uses names the key
            // columns.
            dataToUpdate = BuildParametersWithPk(entity);
        }
        else
        {
            dataToUpdate = BuildParameters(entity);
        }

        // An undefined enum value has no entry here and throws KeyNotFoundException.
        return new(_sqlInsert[sqlOutputMode], dataToUpdate);
    }

    /// <summary>
    /// Get query info with <c>INSERT</c> query with <paramref name="entity"/> as parameters with primary keys.
    /// </summary>
    /// <exception cref="InvalidOperationException">Call <see cref="BuildMapping"/> method before calling this method.</exception>
    /// <exception cref="NotSupportedException">If <see cref="SqlOutputMode"/> equals to SqlOutputMode.PrimaryKey.</exception>
    public SqlQueryInfo GetInsertWithPk(TEntity entity, SqlOutputMode sqlOutputMode)
    {
#pragma warning disable 8481
        if (BuildCompleted is false)
        {
            throw new InvalidOperationException(CB_Data_Repositories
                    .TableMapping_BuildNotCompleted_Exception
                    .ToFormatInvariant($"GetInsertWithPk()"));
        }
#pragma warning restore 8481

        ArgumentNullException.ThrowIfNull(entity);

        if (sqlOutputMode is SqlOutputMode.PrimaryKey)
        {
            throw new NotSupportedException(CB_Data_Repositories.TableMapping_InsertWithPk_PrimaryKeyOutput_NotSupported);
        }

        return new(_sqlInsertWithPk[sqlOutputMode], BuildParametersWithPk(entity));
    }

    /// <summary>
    /// Get query info with <c>UPDATE</c> query with <paramref name="entity"/> as parameters with primary keys.
    /// </summary>
    /// <exception cref="InvalidOperationException">Call <see cref="BuildMapping"/> method before calling this method.</exception>
    public SqlQueryInfo GetUpdate(TEntity entity, SqlOutputMode sqlOutputMode)
    {
#pragma warning disable 8481
        if (BuildCompleted is false)
        {
            throw new InvalidOperationException(CB_Data_Repositories
                    .TableMapping_BuildNotCompleted_Exception
                    .ToFormatInvariant($"GetUpdate()"));
        }
#pragma warning restore 8481

        // This check comes before the null check on the entity, so for a key-only table the
        // NotSupportedException wins even when the entity is null.
        if (ContainsOnlyPkFields is true)
        {
            throw new NotSupportedException(CB_Data_Repositories.TableMapping_Update_OnlyPrimaryKey_NotSupported);
        }

        ArgumentNullException.ThrowIfNull(entity);

        if (sqlOutputMode is SqlOutputMode.PrimaryKey)
        {
            throw new NotSupportedException(CB_Data_Repositories.TableMapping_InsertWithPk_PrimaryKeyOutput_NotSupported);
        }

        // Update parameters need both the key values for the WHERE clause and the column values
        // for SET, so the with-key builder is used.
        return new(_sqlUpdate[sqlOutputMode], BuildParametersWithPk(entity));
    }

    /// <summary>
    /// Get custom string representation for this <see cref="TableMapping{TEntity, TEntityKey}"/> instance.
    /// </summary>
    /// <returns>Custom string representation for this <see cref="TableMapping{TEntity, TEntityKey}"/> instance.</returns>
    public override string ToString()
    {
        return MappingHelper.BuildKey<TEntity, TEntityKey>();
    }

    /// <summary>
    /// Iterate type declared-only public properties to map.
    /// </summary>
    private static SortedSet<string> BuildSet(Type type)
    {
        SortedSet<string> resultFieldMapping = [];

        // DeclaredOnly leaves out inherited properties, so base entity members such as the key are
        // never mapped as ordinary columns.
        var properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                                .Where(p => p.GetCustomAttribute<FieldIgnoredAttribute>() is null);

        foreach (var property in properties)
        {
            var propertyName = property.Name;

            // Matched by name only; a property with one of these names is skipped even on a type
            // that does not implement IUpdateTrackingEntity.
            if (propertyName is nameof(IUpdateTrackingEntity.UCre) ||
                propertyName is nameof(IUpdateTrackingEntity.DCre) ||
                propertyName is nameof(IUpdateTrackingEntity.UMaj) ||
                propertyName is nameof(IUpdateTrackingEntity.DMaj))
            {
                continue;
            }

            // A SortedSet sorts names with ordinal-like comparison and drops duplicates, so the
            // column list and the value list are always built in the same order and stay aligned.
            resultFieldMapping.Add(propertyName);
        }

        return resultFieldMapping;
    }

    /// <summary>
    /// Attempts to get a property value from an anonymous object, class object or structure.
    /// </summary>
    /// <param name="propertyName">Name of the property to get the value from.</param>
    /// <param name="model">Anonymous object, class instance or structure.</param>
    /// <returns>The value corresponding to <paramref name="propertyName"/> if success, <c>null</c> otherwise.</returns>
    private static object? GetPropertyValue(string propertyName, object model)
    {
        var type = model.GetType();

        // A missing property gives a null value rather than an error, so the parameter is still
        // added and is sent as null.
        var property = type.GetProperty(propertyName);

        if (property is null)
        {
            return null;
        }

        return property.GetValue(model, null);
    }

    /// <summary>
    /// Generate returning <c>INSERTED.field(s)</c> used in <c>SQL INSERT</c> command for primary key.
    /// </summary>
    /// <param name="pkFields">Primary key mapping.</param>
    private static string GenerateSqlInsert_InsertedPkFields(SortedSet<string> pkFields)
    {
        var listPkField = pkFields.ToList();
        if (listPkField.Count is 1)
        {
            return $"INSERTED.{listPkField[0]}";
        }
        else
        {
            return string.Join(", ", listPkField.Select(m => $"INSERTED.{m}").ToArray());
        }
    }

    /// <summary>
    /// Populate <see cref="ExpandoObject"/> instance with <paramref name="fields"/> and <paramref name="model"/>.
    /// </summary>
    /// <param name="fields">Fields transformed to <see cref="ExpandoObject"/> instance.</param>
    /// <param name="expando"><see cref="ExpandoObject"/> instance to populate.</param>
    /// <param name="model">Model used to fill the <paramref name="expando"/> instance.</param>
    private static void PopulateDynamicParameters(IEnumerable<string> fields, dynamic expando, object model)
    {
        if (fields is null)
        {
            return;
        }

        // An ExpandoObject is also a dictionary of name to value, which is how the prefixed
        // parameter names are added one by one.
        IDictionary<string, dynamic?> dynamicField = expando;

        foreach (var field in fields)
        {
            var value = GetPropertyValue(field, model);

            // Add throws on a duplicate name; the key and column sets are both added to one object
            // for the with-key commands, so one name in both sets would fail here.
            dynamicField.Add(PARAMPREFIX + field, value);
        }
    }

    /// <summary>
    /// Generates <c>SQL INSERT</c> command fields used in <c>SQL</c> command.
    /// </summary>
    /// <param name="fields">Fields to generate SQL fields for.</param>
    /// <param name="isParameter">True if the field is a paremter, false otherwise.</param>
    private string GenerateSql_InsertFields(SortedSet<string> fields, bool isPkFields, bool isParameter)
    {
        var listField = fields.ToList();

        var prefix = string.Empty;
        if (isParameter)
        {
            // Column names stay bare while value placeholders get "@p_", so a column "Name" is
            // bound to "@p_Name".
            prefix = $"@{PARAMPREFIX}";
        }

        string sqlFields;
        if (listField.Count is 1)
        {
            sqlFields = prefix + listField[0];
        }
        else
        {
            sqlFields = string.Join(", ", listField.Select(m => prefix + m).ToArray());
        }

        // The four tracking values are appended in the order UCre, DCre, UMaj, DMaj on both sides,
        // so the column list and the value list must keep the same order.
        if (NeedAddingUpdateTracking(isPkFields))
        {
            if (isParameter)
            {
                // The creating and updating user both come from the session value "UserID" set on
                // the connection, and both times come from the server clock, so an insert stamps
                // creator and updater the same.
                sqlFields += ", CONVERT(int, SESSION_CONTEXT(N'UserID'))";
                sqlFields += ", CURRENT_TIMESTAMP";
                sqlFields += ", CONVERT(int, SESSION_CONTEXT(N'UserID'))";
                sqlFields += ", CURRENT_TIMESTAMP";
            }
            else
            {
                sqlFields += ", UCre, DCre, UMaj, DMaj";
            }
        }

        return sqlFields;
    }

    /// <summary>
    /// Return <c>true</c> if need to add update tracking, <c>false</c> otherwise.
    /// </summary>
    /// <param name="isPkFields">Is <see cref="IEntityKey"/> fields.</param>
    private bool NeedAddingUpdateTracking(bool isPkFields)
    {
        if (!_hasUpdateTracking)
        {
            return false;
        }

        // A key-only table has a single field list, the key one, so tracking columns are added
        // there; otherwise they go only on the data list so they are not written twice.
        if (ContainsOnlyPkFields)
        {
            return true;
        }

        if (isPkFields is true)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Generates <c>SQL UPDATE</c> command fields with values used in <c>SQL</c> command.
    /// </summary>
    /// <param name="fields">Fields to generate SQL fields for.</param>
    private string GenerateSql_UpdateFieldValues(SortedSet<string> fields, bool isPkFields)
    {
        var listField = fields.ToList();

        string sqlFields;
        if (listField.Count is 1)
        {
            sqlFields = listField[0] + " = @" + PARAMPREFIX + listField[0];
        }
        else
        {
            sqlFields = string.Join(", ", listField.Select(m => m + " = @" + PARAMPREFIX + m).ToArray());
        }

        if (NeedAddingUpdateTracking(isPkFields))
        {
            // Only UMaj and DMaj are set on update, so the creator and creation time written by
            // the insert stay untouched.
            sqlFields += ", UMaj = CONVERT(int, SESSION_CONTEXT(N'UserID'))";
            sqlFields += ", DMaj = CURRENT_TIMESTAMP";
        }

        return sqlFields;
    }

    /// <summary>
    /// Build query parameters from primary key <typeparamref name="TEntityKey"/>.
    /// </summary>
    /// <param name="id">Primary key identify the query parameters to build.</param>
    /// <returns>Query parameters from primary key.</returns>
    private object BuildParameters(TEntityKey id)
    {
        CheckPkFields();

        var model = new ExpandoObject();

        // The key type's own properties are read, so the id passed in must expose every mapped key
        // property by name.
        PopulateDynamicParameters(_pkFieldMapping, model, id);

        return model;
    }

    /// <summary>
    /// Build query parameters from data model <typeparamref name="TEntity"/>.
    /// </summary>
    /// <param name="entity">Data model identify the query parameters to build.</param>
    /// <returns>Query parameters from data model.</returns>
    private object BuildParameters(TEntity entity)
    {
        var model = new ExpandoObject();

        PopulateDynamicParameters(_fieldMapping!, model, entity);

        return model;
    }

    /// <summary>
    /// Build query parameters from data model <typeparamref name="TEntity"/>, and primary key parameters from <see cref="IEntity.Pk"/> property.
    /// </summary>
    /// <param name="entity">Data model identify the query parameters to build.</param>
    /// <returns>Query parameters from data model and primary key.</returns>
    private object BuildParametersWithPk(TEntity entity)
    {
        CheckPkFields();

        var model = new ExpandoObject();

        // Key values are read from the entity by the key type's property names, so the entity must
        // also expose those names, or the missing ones are sent as null.
        PopulateDynamicParameters(_pkFieldMapping, model, entity);
        PopulateDynamicParameters(_fieldMapping!, model, entity);

        return model;
    }

    /// <summary>
    /// Check if primary key fields has been mapped already, throw an exception otherwise.
    /// </summary>
    [MemberNotNull(nameof(_pkFieldMapping))]
    private void CheckPkFields()
    {
        // An empty set fails too, since a WHERE clause built from no key column would match every
        // row.
        if (_pkFieldMapping is null || _pkFieldMapping.Count is 0)
        {
            throw new InvalidOperationException(CB_Data_Repositories
                                                    .TableMapping_PkFieldsMissing
                                                    .ToFormatInvariant(typeof(TEntity), typeof(TEntityKey)));
        }
    }

    /// <summary>
    /// Generate where query based by <see cref="IEntityKey"/>.
    /// </summary>
    /// <remarks>
    /// <para><see cref="IEntityKey"/> must contain at least one property.</para>
    /// </remarks>
    private string GenerateSql_Where()
    {
        CheckPkFields();

        var listPkField = _pkFieldMapping.ToList();

        if (listPkField.Count is 1)
        {
            // Each condition is in brackets and several are joined with AND; for keys "A" and "B"
            // this gives "((A = @p_A) AND (B = @p_B))".
            return $"({listPkField[0]} = @{PARAMPREFIX}{listPkField[0]})";
        }
        else
        {
            var sqlWhere = string.Join(" AND ", listPkField.Select(m => $"({m} = @{PARAMPREFIX}{m})").ToArray());
            return $"({sqlWhere})";
        }
    }

    /// <summary>
    /// Generate <c>SQL</c> <c>INSERT</c> for mapped data model <typeparamref name="TEntity"/>.
    /// </summary>
    /// <param name="fields">Fields used to generate insert command.</param>
    /// <param name="pkFields">PK used to generate output clause.</param>
    /// <returns><c>SQL</c> <c>INSERT</c> for mapped data model <typeparamref name="TEntity"/>.</returns>
    private string GenerateSqlInsert(SortedSet<string> fields, SortedSet<string> pkFields, SqlOutputMode sqlOutputMode)
    {
        var dbFields = GenerateSql_InsertFields(fields, isPkFields: false, isParameter: false);
        var dbParameters = GenerateSql_InsertFields(fields, isPkFields: false, isParameter: true);

        string outputClause;
        switch (sqlOutputMode)
        {
            case SqlOutputMode.PrimaryKey:
                var dbOutput = GenerateSqlInsert_InsertedPkFields(pkFields);
                // The OUTPUT clause goes between the column list and VALUES, the place SQL Server
                // requires in an INSERT.
                outputClause = $"OUTPUT {dbOutput}";
                break;

            case SqlOutputMode.Record:
                outputClause = "OUTPUT INSERTED.*";
                break;

            default:
                outputClause = string.Empty;
                break;
        }

        var sqlInsert = $@"INSERT INTO {_tableName}
                      ({dbFields}) {outputClause}
                      VALUES ({dbParameters});";

        return sqlInsert.Flatten();
    }

    /// <summary>
    /// Generate <c>SQL</c> <c>INSERT</c> for mapped data model <typeparamref name="TEntity"/>.
    /// </summary>
    /// <param name="pkFields">Primary keys to be inserted with data model.</param>
    /// <returns><c>SQL</c> <c>INSERT</c> for mapped data model <typeparamref name="TEntity"/>.</returns>
    private string GenerateSqlInsertWithPk(SortedSet<string> fields, SortedSet<string> pkFields, SqlOutputMode sqlOutputMode)
    {
        string sqlFields;
        string sqlParameters;
        if (ContainsOnlyPkFields)
        {
            sqlFields = GenerateSql_InsertFields(pkFields, isPkFields: true, isParameter: false);
            sqlParameters = GenerateSql_InsertFields(pkFields, isPkFields: true, isParameter: true);
        }
        else
        {
            // Key columns come first on both sides and the data columns follow, so each value
            // lines up with its column.
            var sqlPkFields = GenerateSql_InsertFields(pkFields, isPkFields: true, isParameter: false);
            var sqlPkParameters = GenerateSql_InsertFields(pkFields, isPkFields: true, isParameter: true);
            var sqlDataFields = GenerateSql_InsertFields(fields, isPkFields: false, isParameter: false);
            var sqlDataParameters = GenerateSql_InsertFields(fields, isPkFields: false, isParameter: true);

            sqlFields = string.Join(", ", new string[] { sqlPkFields, sqlDataFields });
            sqlParameters = string.Join(", ", new string[] { sqlPkParameters, sqlDataParameters });
        }

        string outputClause;
        if (sqlOutputMode is SqlOutputMode.Record)
        {
            outputClause = "OUTPUT INSERTED.*";
        }
        else
        {
            outputClause = string.Empty;
        }

        var sqlInsert = $@"INSERT INTO {_tableName}
                      ({sqlFields}) {outputClause}
                      VALUES ({sqlParameters});";

        return sqlInsert.Flatten();
    }

    /// <summary>
    /// Generate <c>SQL UPDATE</c> for mapped data model <typeparamref name="TEntity"/>.
    /// </summary>
    /// <param name="fields">Fields used to generate update command.</param>
    /// <returns><c>SQL</c> <c>UPDATE</c> for mapped data model <typeparamref name="TEntity"/>.</returns>
    private string GenerateSqlUpdate(SortedSet<string> fields, string sqlWhere, SqlOutputMode sqlOutputMode)
    {
        var sqlFields = GenerateSql_UpdateFieldValues(fields, isPkFields: false);

        string outputClause;
        if (sqlOutputMode is SqlOutputMode.Record)
        {
            outputClause = "OUTPUT INSERTED.*";
        }
        else
        {
            outputClause = string.Empty;
        }

        var sqlUpdate = $@"UPDATE {_tableName} SET
                      {sqlFields}
                      {outputClause}
                      WHERE {sqlWhere};";

        return sqlUpdate.Flatten();
    }
}
