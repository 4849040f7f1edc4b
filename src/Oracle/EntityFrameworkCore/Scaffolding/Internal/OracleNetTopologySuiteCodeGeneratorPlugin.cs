using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;
using Microsoft.EntityFrameworkCore.Scaffolding;
using Oracle.EntityFrameworkCore.Infrastructure;

namespace Oracle.EntityFrameworkCore.Scaffolding.Internal;

/// <summary>
/// Adds Oracle NetTopologySuite-specific code to a scaffolded DbContext.
/// </summary>
public class OracleNetTopologySuiteCodeGeneratorPlugin : ProviderCodeGeneratorPlugin
{
    /// <summary>
    /// Looks up the overload by its exact parameter types, (OracleDbContextOptionsBuilder, double).
    /// </summary>
    private static readonly MethodInfo UseNetTopologySuiteMethodInfo
        = typeof(OracleNetTopologySuiteDbContextOptionsBuilderExtensions).GetRuntimeMethod(nameof(OracleNetTopologySuiteDbContextOptionsBuilderExtensions.UseNetTopologySuite), [typeof(OracleDbContextOptionsBuilder), typeof(double)])!;

    /// <summary>
    /// Generates the provider-specific context options setup code.
    /// </summary>
    /// <returns>A method call code fragment.</returns>
    public override MethodCallCodeFragment GenerateProviderOptions()
    {
        // The fragment carries no arguments, so generated code calls UseNetTopologySuite() and
        // gets the default tolerance of 0.005.
        return new MethodCallCodeFragment(UseNetTopologySuiteMethodInfo);
    }
}
