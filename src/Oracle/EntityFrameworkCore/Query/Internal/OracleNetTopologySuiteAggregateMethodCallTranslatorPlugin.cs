/*
 * Registers the Oracle NetTopologySuite aggregate translator with EF Core through Translators,
 * built once per plugin from the injected type mapping source, expression factory and context
 * options.
 */
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;

namespace Oracle.EntityFrameworkCore.Query.Internal;

public class OracleNetTopologySuiteAggregateMethodCallTranslatorPlugin : IAggregateMethodCallTranslatorPlugin
{
    public OracleNetTopologySuiteAggregateMethodCallTranslatorPlugin(IRelationalTypeMappingSource typeMappingSource,
        ISqlExpressionFactory sqlExpressionFactory,
        IDbContextOptions options)
    {
        Translators = new IAggregateMethodCallTranslator[]
            { new OracleNetTopologySuiteAggregateMethodTranslator(sqlExpressionFactory, typeMappingSource, options) };
    }

    public virtual IEnumerable<IAggregateMethodCallTranslator> Translators { get; }
}
