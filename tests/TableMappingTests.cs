/*
 * Checks the exact T-SQL text and parameter counts that TableMapping generates for an entity type
 * and its key type, once BuildMapping has run. Key columns become parameterized WHERE predicates,
 * and tracking columns are filled from the session user and the current timestamp. Other cases
 * check that a key-only entity, a key type without properties, and a call made before BuildMapping
 * are each refused. A final test checks that TableMappingCache returns a stored mapping for its
 * type pair.
 */
using GallaTor.Data.Repositories;

namespace Repositories.Tests;

public sealed class TableMappingTests
{
    /// <summary>
    /// The tracking columns get this session expression rather than a parameter, so they never add
    /// to QueryParametersCount.
    /// </summary>
    private const string User = "CONVERT(int, SESSION_CONTEXT(N'UserID'))";
    /// <summary>
    /// There is one predicate per key column, joined with AND. Each predicate uses a parameter
    /// named p_ plus the column name.
    /// </summary>
    private const string Where = "WHERE ((Code = @p_Code) AND (Scope = @p_Scope));";

    [Fact]
    public void BuildMapping_WritesTheTSqlOfACompositeKeyWithTrackingColumns()
    {
        var mapping = new TableMapping<Tag, TagKey>("dbo.Tag");
        mapping.BuildMapping();
        var tag = new Tag { Scope = "Shop", Code = "NEW", Title = "New" };
        var key = new TagKey { Scope = "Shop", Code = "NEW" };
        // The doubled braces survive interpolation as {0}, so string.Format later puts the OUTPUT
        // clause between the column list and VALUES. The key columns are left out, so Title is the
        // only parameter.
        var insert = $"INSERT INTO dbo.Tag (Title, UCre, DCre, UMaj, DMaj) {{0}}VALUES (@p_Title, {User}, CURRENT_TIMESTAMP, {User}, CURRENT_TIMESTAMP);";

        Assert.Equal("SELECT * FROM dbo.Tag;", mapping.GetSelectAll().SqlText);
        Assert.Equal($"SELECT * FROM dbo.Tag {Where}", mapping.GetSelectById(key).SqlText);
        // There are two parameters, one for each key column: Code and Scope.
        Assert.Equal(2, mapping.GetSelectById(key).QueryParametersCount);
        Assert.Equal($"DELETE FROM dbo.Tag {Where}", mapping.GetDelete(key).SqlText);
        Assert.Equal(string.Format(insert, ""), mapping.GetInsert(tag, SqlOutputMode.None).SqlText);
        Assert.Equal(string.Format(insert, "OUTPUT INSERTED.Code, INSERTED.Scope "), mapping.GetInsert(tag, SqlOutputMode.PrimaryKey).SqlText);
        Assert.Equal(string.Format(insert, "OUTPUT INSERTED.* "), mapping.GetInsert(tag, SqlOutputMode.Record).SqlText);
        // One parameter: Title; the tracking columns take none.
        Assert.Equal(1, mapping.GetInsert(tag, SqlOutputMode.None).QueryParametersCount);
        Assert.Equal(
            $"INSERT INTO dbo.Tag (Code, Scope, Title, UCre, DCre, UMaj, DMaj) VALUES (@p_Code, @p_Scope, @p_Title, {User}, CURRENT_TIMESTAMP, {User}, CURRENT_TIMESTAMP);",
            mapping.GetInsertWithPk(tag, SqlOutputMode.None).SqlText);
        Assert.Throws<NotSupportedException>(() => mapping.GetInsertWithPk(tag, SqlOutputMode.PrimaryKey));
        Assert.Equal($"UPDATE dbo.Tag SET Title = @p_Title, UMaj = {User}, DMaj = CURRENT_TIMESTAMP OUTPUT INSERTED.* {Where}",
            mapping.GetUpdate(tag, SqlOutputMode.Record).SqlText);
        // The count is 3: Title in SET plus the two key parameters in WHERE.
        Assert.Equal(3, mapping.GetUpdate(tag, SqlOutputMode.None).QueryParametersCount);
    }

    [Fact]
    public void BuildMapping_OfAKeyOnlyEntity_InsertsTheKeyAndRefusesUpdate()
    {
        var mapping = new TableMapping<ProductTag, ProductTagKey>("dbo.ProductTag");
        mapping.BuildMapping();
        var productTag = new ProductTag { ProductId = 1, TagCode = "NEW" };

        // Every property of ProductTag is part of its key.
        Assert.True(mapping.ContainsOnlyPkFields);
        var insert = mapping.GetInsert(productTag, SqlOutputMode.None);
        // With no other columns, the key columns themselves are inserted, and no tracking columns
        // appear.
        Assert.Equal("INSERT INTO dbo.ProductTag (ProductId, TagCode) VALUES (@p_ProductId, @p_TagCode);", insert.SqlText);
        Assert.Equal(2, insert.QueryParametersCount);
        Assert.Throws<NotSupportedException>(() => mapping.GetInsert(productTag, SqlOutputMode.PrimaryKey));
        // Update is refused because nothing outside the key is left to SET.
        Assert.Throws<NotSupportedException>(() => mapping.GetUpdate(productTag, SqlOutputMode.None));
    }

    [Fact]
    public void BuildMapping_RefusesAKeyTypeWithNoProperty_NamingBothTypes()
    {
        // The error comes from BuildMapping, not from the constructor, and its message gives both
        // full type names.
        var error = Assert.Throws<InvalidOperationException>(() => new TableMapping<Unkeyed, EmptyKey>("dbo.Unkeyed").BuildMapping());

        Assert.Contains(typeof(Unkeyed).FullName!, error.Message);
        Assert.Contains(typeof(EmptyKey).FullName!, error.Message);
    }

    [Fact]
    public void GetSelectAll_BeforeBuildMapping_IsRefused()
    {
        // Any SQL generation before BuildMapping throws.
        Assert.Throws<InvalidOperationException>(() => new TableMapping<Tag, TagKey>("dbo.Tag").GetSelectAll());
    }

    [Fact]
    public void TableMappingCache_ReturnsTheStoredMapping_AndNamesBothTypesOfAMissingOne()
    {
        var cache = new TableMappingCache();
        var mapping = new TableMapping<Tag, TagKey>("dbo.Tag");
        // The cache finds a mapping by its entity and key type pair; BuildMapping is not needed to
        // store one.
        cache.StoreTableMapping(mapping);

        Assert.True(cache.TryRetreiveTableMapping<Tag, TagKey>());
        // The stored instance itself comes back, not a copy.
        Assert.Same(mapping, cache.RetreiveTableMapping<Tag, TagKey>());
        Assert.False(cache.TryRetreiveTableMapping<Stock, StockKey>());
        var error = Assert.Throws<InvalidOperationException>(() => cache.RetreiveTableMapping<Stock, StockKey>());
        Assert.Contains(typeof(Stock).FullName!, error.Message);
        Assert.Contains(typeof(StockKey).FullName!, error.Message);
    }
}
