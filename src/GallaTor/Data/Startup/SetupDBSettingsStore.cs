using System.Data.Common;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace GallaTor.Data.Startup;

/// <summary>
/// Registers the settings of the databases.
/// </summary>
public static class SetupDBSettingsStore
{
    /// <summary>
    /// Registers the <see cref="DBSettingsStore"/> and, unless one is registered already, SQL Server's
    /// <see cref="DbProviderFactory"/>.
    /// </summary>
    public static IServiceCollection RegisterDBSettingsStore(this IServiceCollection services)
    {
        services.AddSingleton<DBSettingsStore>();
        services.TryAddSingleton<DbProviderFactory>(SqlClientFactory.Instance);
        return services;
    }
}
