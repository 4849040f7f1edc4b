/*
 * Checks that the design-time services of the Oracle NetTopologySuite plugin give scaffolding two
 * things: a provider-options call to UseNetTopologySuite with no arguments, and a type mapping
 * plugin that maps the SDO_GEOMETRY store type to Geometry.
 */
using Microsoft.EntityFrameworkCore.Scaffolding;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using NetTopologySuite.Geometries;
using Oracle.EntityFrameworkCore.Design.Internal;

namespace Tests;

public class DesignTimeServicesTests
{
    [Fact]
    public void Scaffolding_gets_UseNetTopologySuite_and_the_SDO_GEOMETRY_mapping()
    {
        var services = new ServiceCollection();
        new OracleNetTopologySuiteDesignTimeServices().ConfigureDesignTimeServices(services);
        using var provider = services.BuildServiceProvider();

        var options = provider.GetRequiredService<IProviderCodeGeneratorPlugin>().GenerateProviderOptions()!;
        Assert.Equal(("UseNetTopologySuite", 0), (options.Method, options.Arguments.Count));
        // The mixed-case name "Sdo_Geometry" makes the test require a match that ignores case.
        var mapping = provider.GetRequiredService<IRelationalTypeMappingSourcePlugin>()
            .FindMapping(new RelationalTypeMappingInfo(storeTypeName: "Sdo_Geometry"));
        Assert.Equal(typeof(Geometry), mapping!.ClrType);
    }
}
