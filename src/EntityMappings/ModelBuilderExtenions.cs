/*
 * Scans an assembly for concrete types that are not open generic definitions and that implement
 * IEntityTypeConfiguration<T>, then applies one new instance of each to the model builder.
 */
using Microsoft.EntityFrameworkCore;
using System.Reflection;

namespace Zennovik.Core.Business.EntityMappings;

public static class ModelBuilderExtenions
{
    public static void AddEntityConfigurationsFromAssembly(
        this ModelBuilder modelBuilder, Assembly assembly)
    {
        foreach (var type in assembly.GetTypes()
                     .Where(t => !t.IsAbstract
                                 && !t.IsGenericTypeDefinition
                                 && t.GetTypeInfo().ImplementedInterfaces.Any(i => i.GetTypeInfo().IsGenericType && i.GetGenericTypeDefinition() == typeof(IEntityTypeConfiguration<>))))
        {
            // Each matched type needs a parameterless constructor. Holding the instance as dynamic
            // lets ApplyConfiguration bind its generic entity type at run time, because the type
            // is found only by reflection.
            dynamic mapping = Activator.CreateInstance(type);
            modelBuilder.ApplyConfiguration(mapping);
        }
    }
}
