using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;

namespace Oracle.EntityFrameworkCore.Query.Internal;

/// <summary>
/// Hands EF Core the translator of members of NetTopologySuite geometries.
/// </summary>
public class OracleNetTopologySuiteMemberTranslatorPlugin : IMemberTranslatorPlugin
{
    /// <summary>
    /// Initializes a new instance of the <see cref="OracleNetTopologySuiteMemberTranslatorPlugin" /> class.
    /// </summary>
    /// <param name="typeMappingSource">The relational type mapping source.</param>
    /// <param name="sqlExpressionFactory">A factory for SQL expressions.</param>
    /// <param name="options">The context's options.</param>
    public OracleNetTopologySuiteMemberTranslatorPlugin(IRelationalTypeMappingSource typeMappingSource,
        ISqlExpressionFactory sqlExpressionFactory,
        IDbContextOptions options)
    {
        Translators = new IMemberTranslator[]
            { new OracleGeometryMemberTranslator(typeMappingSource, sqlExpressionFactory, options) };
    }

    /// <summary>
    /// The member translators.
    /// </summary>
    public virtual IEnumerable<IMemberTranslator> Translators { get; }
}
