using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Scaffolding;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using NetTopologySuite;
using Oracle.EntityFrameworkCore.Scaffolding.Internal;
using Oracle.EntityFrameworkCore.Storage.Internal;

namespace Oracle.EntityFrameworkCore.Design.Internal;

/// <summary>
/// Registers the NetTopologySuite services that EF Core's design-time tools use when scaffolding.
/// </summary>
public class OracleNetTopologySuiteDesignTimeServices : IDesignTimeServices
{
    /// <summary>
    /// Adds the type mapping and code generator plugins, as the run-time services do.
    /// </summary>
    /// <param name="serviceCollection">The design-time services.</param>
    public virtual void ConfigureDesignTimeServices(IServiceCollection serviceCollection)
    {
        serviceCollection.TryAddSingleton<NtsGeometryServices>(NtsGeometryServices.Instance);
        new EntityFrameworkRelationalServicesBuilder(serviceCollection)
            .TryAdd<IRelationalTypeMappingSourcePlugin, OracleNetTopologySuiteTypeMappingSourcePlugin>();

        // The design-time builder knows no code generator plugins by type, so this one is added
        // as a provider-specific service, once however often this runs.
        new EntityFrameworkRelationalDesignServicesBuilder(serviceCollection)
            .TryAddProviderSpecificServices(services => services
                .TryAddSingletonEnumerable<IProviderCodeGeneratorPlugin, OracleNetTopologySuiteCodeGeneratorPlugin>());
    }
}
