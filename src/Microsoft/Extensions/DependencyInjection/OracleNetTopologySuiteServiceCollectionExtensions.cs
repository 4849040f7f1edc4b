using System.Diagnostics.CodeAnalysis;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection.Extensions;
using NetTopologySuite;
using Oracle.EntityFrameworkCore.Query.Internal;
using Oracle.EntityFrameworkCore.Storage.Internal;

namespace Microsoft.Extensions.DependencyInjection;

/// <summary>
/// Extension methods to add services.
/// </summary>
public static class OracleNetTopologySuiteServiceCollectionExtensions
{
    /// <summary>
    /// <para>
    /// Adds the services required by the Oracle NetTopologySuite provider for Entity
    /// Framework to an <see cref="IServiceCollection" />.
    /// </para>
    /// <para>
    /// Calling this method is no longer necessary when building most applications, including those that
    /// use dependency injection in ASP.NET or elsewhere.
    /// It is only needed for some less common application patterns.
    /// </para>
    /// </summary>
    /// <remarks>
    /// See <see href="https://learn.microsoft.com/ef/core/modeling/spatial">Modeling spatial data in EF Core</see> for more information.
    /// </remarks>
    /// <param name="serviceCollection">The <see cref="IServiceCollection" /> to add services to.</param>
    /// <returns>The same service collection so that multiple calls can be chained.</returns>
    [RequiresDynamicCode("NTS types are not supported with NativeAOT")]
    public static IServiceCollection AddEntityFrameworkOracleNetTopologySuite(
        this IServiceCollection serviceCollection
        )
    {
        // TryAddSingleton only registers when no NtsGeometryServices is already present, so an
        // instance the application registered earlier is kept; otherwise the shared
        // NtsGeometryServices.Instance is used.
        serviceCollection.TryAddSingleton<NtsGeometryServices>(NtsGeometryServices.Instance);

        // TryAdd skips a plugin type that is already registered, so calling this method more than
        // once does not add duplicate translators or mapping sources.
        new EntityFrameworkRelationalServicesBuilder(serviceCollection)
            .TryAdd<IRelationalTypeMappingSourcePlugin, OracleNetTopologySuiteTypeMappingSourcePlugin>()
            .TryAdd<IMethodCallTranslatorPlugin, OracleNetTopologySuiteMethodCallTranslatorPlugin>()
            .TryAdd<IAggregateMethodCallTranslatorPlugin, OracleNetTopologySuiteAggregateMethodCallTranslatorPlugin>()
            .TryAdd<IMemberTranslatorPlugin, OracleNetTopologySuiteMemberTranslatorPlugin>();

        // Returned so calls can be chained.
        return serviceCollection;
    }
}
