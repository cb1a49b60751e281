using System.Reflection;

namespace GallaTor.Extensions;

/// <summary>
/// Extensions of <see cref="Assembly"/>.
/// </summary>
public static class AssemblyExtensions
{
    /// <summary>
    /// Filter standing for every assembly.
    /// </summary>
    private const string ALL = "*.*";

    /// <summary>
    /// Returns the assemblies of the .dll files in the folder of <paramref name="assembly"/> whose name ends with one of
    /// <paramref name="filters"/>, <c>*.*</c> standing for all.
    /// </summary>
    /// <remarks>Files that are not .NET assemblies are skipped; assemblies already loaded are reused.</remarks>
    /// <param name="assembly">The assembly whose folder is scanned.</param>
    /// <param name="filters">The endings of the assembly names to keep.</param>
    /// <returns>The matching assemblies.</returns>
    public static IEnumerable<Assembly> GetSameDirectoryAssemblies(this Assembly assembly, params string[] filters)
    {
        var folder = Path.GetDirectoryName(assembly.Location)!;
        var loadedAssemblies = AppDomain.CurrentDomain.GetAssemblies();
        List<Assembly> result = [];

        foreach (var file in Directory.EnumerateFiles(folder, "*.dll"))
        {
            var name = Path.GetFileNameWithoutExtension(file);
            if (!filters.Any(filter => filter == ALL || name.EndsWith(filter, StringComparison.OrdinalIgnoreCase)))
            {
                continue;
            }

            AssemblyName assemblyName;
            try
            {
                assemblyName = AssemblyName.GetAssemblyName(file);
            }
            catch (BadImageFormatException)
            {
                continue;
            }

            result.Add(loadedAssemblies.FirstOrDefault(loaded => AssemblyName.ReferenceMatchesDefinition(loaded.GetName(), assemblyName))
                       ?? Assembly.LoadFrom(file));
        }

        return result;
    }

    /// <summary>
    /// Returns the simple name of the assembly.
    /// </summary>
    public static string? GetCompactName(this Assembly assembly)
    {
        return assembly.GetName().Name;
    }

    /// <summary>
    /// Returns the classes of the assembly that are assignable to <typeparamref name="T"/>.
    /// </summary>
    /// <typeparam name="T">The type the classes must be assignable to.</typeparam>
    public static IEnumerable<Type> DiscoverClasses<T>(this Assembly assembly)
    {
        return assembly.GetTypes().Where(type => type.IsClass && type.IsAssignableTo(typeof(T)));
    }
}
