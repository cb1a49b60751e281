/*
 * Registers repository classes with dependency injection by scanning assemblies found next to the
 * calling assembly. RegisterRepositories first registers the shared database store, settings
 * store, table-mapping cache and the scoped service bundle that repositories take in their
 * constructors. It then registers each concrete IRepository class under one interface chosen by
 * GetRepositoryMainInterface. That interface is found by counting how often each interface is
 * reached while ScanInterface walks the interface graph recursively.
 */
using System.Reflection;
using GallaTor.Data.Repositories;
using GallaTor.Data.Startup;
using GallaTor.Domain.Repositories;
using GallaTor.Extensions;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GallaTor.Domain.Startup;

/// <summary>
/// Setup script of all respositories injected
/// </summary>
public static class SetupRepositories
{
    /// <summary>
    /// Inject all registered repositories
    /// </summary>
    /// <param name="services"></param>
    /// <param name="loggerFactory">Logger</param>
    /// <param name="assemblyNameFilters">Filter — returns assemblies whose name ends with any of these strings. If omitted, all assemblies in the same folder as this library are returned.</param>
    /// <returns>The bundled <see cref="IServiceCollection"/></returns>
    public static IServiceCollection RegisterRepositories(this IServiceCollection services,ILoggerFactory loggerFactory, params string[] assemblyNameFilters)
    {
        // An empty filter list becomes the single "*.*" pattern, so the assembly search below
        // always receives at least one filter.
        if(assemblyNameFilters.Length==0)assemblyNameFilters=["*.*"];

        var logger = loggerFactory.CreateLogger("RegisterRepositories");
        if (logger.IsEnabled(LogLevel.Information))
            logger.LogInformation("Repositories => Recherche des repositories dans les assembly nommés '{AssemblyNameFilter}'"
                , string.Join(",",assemblyNameFilters) );
        
        // The search starts from the calling assembly, so the result depends on which assembly
        // invokes this extension method.
        var callingAssemblies=Assembly.GetCallingAssembly().GetSameDirectoryAssemblies(assemblyNameFilters);
        if (logger.IsEnabled(LogLevel.Debug))
            logger.LogDebug("Repositories => {Count} assembly trouvés",callingAssemblies.Count());

        // With no assemblies found, nothing is registered at all, not even the store, cache and
        // service bundle below.
        if(!callingAssemblies.Any())
            return services;

        // Shared infrastructure is registered once, before the per-assembly loop, so every
        // repository resolves the same store and mapping cache.
        services.AddSingleton<GallaTor.Data.IDbStore, GallaTor.Data.DBStore>();
        services.RegisterDBSettingsStore();
        
        services.AddSingleton<ITableMappingCache,TableMappingCache>();
        services.AddScoped<IRepositoryServicesAggregate, RepositoryServicesAggregate >();
        
        int nbTotalRegistred = 0;
        foreach (var assembly in callingAssemblies)
        {
            int nbRegistred=0;
            var compactAssemblyName=assembly.GetCompactName();
            if (logger.IsEnabled(LogLevel.Debug))
                logger.LogDebug("Repositories => Recherche de repository au niveau de l'assembly '{AssName}'", compactAssemblyName);
            
            var classes = assembly.DiscoverClasses<IRepository>();
            if(classes.Any())
            {
                foreach (var repository in classes)
                {
                    // Abstract classes such as the generic base repositories are skipped; only
                    // concrete classes can be constructed by the container.
                    if(repository.IsAbstract) continue;
                    // A class whose main interface is ambiguous or missing is logged and skipped
                    // rather than registered under a wrong service type.
                    var mainInterface=GetRepositoryMainInterface(repository);
                    if(mainInterface is null)
                    {
                        logger.LogWarning("Repositories => SKIPPED : No main interface implementing IRepository found for '{Repository}' in assembly '{AssName}' (Namespace : {Namespace})",
                            repository.Name, compactAssemblyName, repository.Namespace);
                        continue;
                    }

                    if(logger.IsEnabled(LogLevel.Trace))
                        logger.LogTrace("Repositories => Found '{Repository}' implementing interface '{Iface}' in assembly '{AssName}' (Namespace : {Namespace})",
                            repository.Name, mainInterface.Name, compactAssemblyName, repository.Namespace);
                    nbRegistred++;

                    // Scoped lifetime matches the scoped service bundle that repositories depend
                    // on.
                    services.AddScoped(mainInterface, repository);
                }
            }
            if(nbRegistred==0)
            {
                if (logger.IsEnabled(LogLevel.Debug))
                    logger.LogDebug("Repositories => Aucune implémentation de type IRepository n'a été trouvée dans l'assembly '{AssName}'", 
                        compactAssemblyName);

            }
            else
            {
                nbTotalRegistred+=nbRegistred;
                if(logger.IsEnabled(LogLevel.Debug))
                    logger.LogDebug("Repositories => {NbRegistred} implémentation de type IRepository enregistrées : Assembly '{AssName}'", 
                        nbRegistred, compactAssemblyName);
            }
        }
        
        
        // A zero total is logged as a warning without checking the log level.
        if(nbTotalRegistred == 0)
            logger.LogWarning("Repositories => Aucune implémentation de type IRepository n'a été enregistrée.");
        else if (logger.IsEnabled(LogLevel.Information))
            logger.LogInformation("Repositories => {NbRegistred} implémentation de type IRepository ont été ajouté à l'injection de dépendance."
                , nbTotalRegistred);
        
        return services;
    }

    /// <summary>
    /// Returns the only interface reached exactly once in the whole interface graph that extends
    /// <see cref="IRepository"/> and whose full name does not start with "GallaTor"; returns null when
    /// there are zero or several.
    /// </summary>
    private static Type? GetRepositoryMainInterface(Type repository)
    {
        // Maps each interface to the number of times it is reached across all paths of the graph.
        Dictionary<Type, int> ifScan = [];
        var interfaces = repository.GetInterfaces();

        foreach (var iface in interfaces)
        {
            ScanInterface(ifScan, iface);
        }

        // Example: a class implementing IFooRepository, which extends IDataCrudOperations, which
        // extends IRepository. GetInterfaces returns all three. Scanning gives IFooRepository 1,
        // IDataCrudOperations 2 and IRepository 4, so only the leaf interface has a count of one.
        // The name filter drops interfaces whose full name starts with "GallaTor", and the last
        // filter keeps only interfaces that extend IRepository.
        var mainInterfaces=ifScan.Where(x => x.Value==1).Where(x=> !x.Key.ToString().StartsWith("GallaTor", StringComparison.Ordinal))
            .Where(x=> x.Key.IsAssignableTo(typeof(IRepository))).Select(x=>x.Key).ToList();
        
        if(mainInterfaces.Count==1)
            return mainInterfaces[0];
        else
        {
            return null; 
        }
    }

    private static void ScanInterface(Dictionary<Type,int> ifScan,Type ifToScan)
    {
        // TryAdd fails when the interface is already counted, and the count is incremented
        // instead.
        if(!ifScan.TryAdd(ifToScan, 1))
            ifScan[ifToScan]+=1;

        // Recursing into inherited interfaces raises the counts of every ancestor, so a shared
        // ancestor never ends with a count of one.
        var itsInterfaces = ifToScan.GetInterfaces();

        foreach (var iface in itsInterfaces)
        {
            ScanInterface(ifScan,iface);
        }

    }

}
