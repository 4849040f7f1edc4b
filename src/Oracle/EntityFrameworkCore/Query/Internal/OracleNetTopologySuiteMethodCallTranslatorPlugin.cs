using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;

namespace Oracle.EntityFrameworkCore.Query.Internal;

/// <summary>
/// Hands EF Core the translators of methods on NetTopologySuite geometries.
/// </summary>
public class OracleNetTopologySuiteMethodCallTranslatorPlugin : IMethodCallTranslatorPlugin
{
    /// <summary>
    /// Initializes a new instance of the <see cref="OracleNetTopologySuiteMethodCallTranslatorPlugin" /> class.
    /// </summary>
    /// <param name="typeMappingSource">The relational type mapping source.</param>
    /// <param name="sqlExpressionFactory">A factory for SQL expressions.</param>
    /// <param name="options">The context's options.</param>
    public OracleNetTopologySuiteMethodCallTranslatorPlugin(IRelationalTypeMappingSource typeMappingSource,
        ISqlExpressionFactory sqlExpressionFactory,
        IDbContextOptions options)
    {
        Translators = new IMethodCallTranslator[]
        {
            new OracleGeometryMethodTranslator(typeMappingSource, sqlExpressionFactory, options),
            new OracleGeometryCollectionMethodTranslator(typeMappingSource, sqlExpressionFactory)
        };
    }

    /// <summary>
    /// The method call translators.
    /// </summary>
    public virtual IEnumerable<IMethodCallTranslator> Translators { get; }
}
