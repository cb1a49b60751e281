/*
 * Checks pieces that need no database: the query text and parameter count of SqlQueryInfo, the
 * logger creation of RepositoryServicesAggregate, and the code and message of the repository save
 * error.
 */
using System.Dynamic;
using GallaTor.Data.Repositories;
using GallaTor.Domain.Errors;
using GallaTor.Domain.Repositories;
using Microsoft.Extensions.Logging.Abstractions;

namespace Repositories.Tests;

public sealed class ServicesTests
{
    [Fact]
    public void SqlQueryInfo_FlattensTheTextAndCountsTheParameters()
    {
        IDictionary<string, object?> parameters = new ExpandoObject();
        parameters["p_Id"] = 1;
        parameters["p_Name"] = "Pen";

        // The expected text is the flattened form, each run of spaces, tabs and line breaks
        // becoming one space with the ends trimmed; the ExpandoObject holds two entries, hence a
        // count of 2.
        var query = new SqlQueryInfo("SELECT *\r\n   FROM dbo.Product\n\tWHERE Id = @p_Id  ", parameters);

        Assert.Equal("SELECT * FROM dbo.Product WHERE Id = @p_Id", query.SqlText);
        Assert.Equal(2, query.QueryParametersCount);
        Assert.Equal(0, new SqlQueryInfo("SELECT 1;").QueryParametersCount);
        Assert.Throws<ArgumentException>(() => new SqlQueryInfo(" \n "));
    }

    [Fact]
    public void CreateLogger_RefusesAnEmptyName()
    {
        var services = new RepositoryServicesAggregate(null!, null!, null!, NullLoggerFactory.Instance, new TableMappingCache());

        Assert.NotNull(services.CreateLogger("Products"));
        Assert.Throws<ArgumentException>(() => services.CreateLogger(""));
    }

    [Fact]
    public void SaveError_GivesItsCodeAndMessage()
    {
        var error = CoreErrors.Repository.SaveError(RepositoryOperations.Update, "dbo.Product", "7");

        Assert.Equal("Core.Repository.SaveError", error.Code);
        Assert.Equal("L'opération de type 'Update' au niveau du repository a échoué (Table 'dbo.Product' - PK = '7').", error.Message);
    }
}
