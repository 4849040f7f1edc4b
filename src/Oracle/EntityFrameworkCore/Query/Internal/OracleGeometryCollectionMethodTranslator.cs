using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Diagnostics;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Query.SqlExpressions;
using Microsoft.EntityFrameworkCore.Storage;
using NetTopologySuite.Geometries;

namespace Oracle.EntityFrameworkCore.Query.Internal;

/// <summary>
/// Translates element access on geometry collections to Oracle.
/// </summary>
/// <remarks>
/// Matches <c>Enumerable.ElementAt(source, int)</c> calls whose result is a
/// <see cref="Geometry" />.
/// </remarks>
public class OracleGeometryCollectionMethodTranslator : IMethodCallTranslator
{
    /// <summary>
    /// Selects ElementAt(source, int), which leaves out the Index overload. Single throws if the
    /// match is not exactly one method. The generic definition is kept so that any closed
    /// ElementAt&lt;T&gt; can be compared against it.
    /// </summary>
    private static readonly MethodInfo _elementAtMethod
        = typeof(Enumerable)
            .GetMethods(BindingFlags.Static | BindingFlags.Public)
            .Single(m => m.Name == nameof(Enumerable.ElementAt)
                && m.GetParameters().Length == 2
                && m.GetParameters()[1].ParameterType == typeof(int))
            .GetGenericMethodDefinition();

    private readonly IRelationalTypeMappingSource _typeMappingSource;
    private readonly ISqlExpressionFactory _sqlExpressionFactory;

    /// <summary>
    /// Initializes a new instance of the <see cref="OracleGeometryCollectionMethodTranslator" /> class.
    /// </summary>
    /// <param name="typeMappingSource">The relational type mapping source.</param>
    /// <param name="sqlExpressionFactory">A factory for SQL expressions.</param>
    public OracleGeometryCollectionMethodTranslator(
        IRelationalTypeMappingSource typeMappingSource,
        ISqlExpressionFactory sqlExpressionFactory)
    {
        _typeMappingSource = typeMappingSource;
        _sqlExpressionFactory = sqlExpressionFactory;
    }

    /// <summary>
    /// Translates <c>ElementAt</c> calls on NetTopologySuite geometry collections.
    /// </summary>
    /// <param name="instance">The instance expression.</param>
    /// <param name="method">The called method.</param>
    /// <param name="arguments">The call arguments.</param>
    /// <param name="logger">The query diagnostics logger.</param>
    /// <returns>The translated SQL expression, or <see langword="null" />.</returns>
    public virtual SqlExpression? Translate(
        SqlExpression? instance, MethodInfo method, IReadOnlyList<SqlExpression> arguments,
        IDiagnosticsLogger<DbLoggerCategory.Query> logger)
    {
        // The element index is 0-based, but Oracle SDO_UTIL.EXTRACT
        // is 1-based. Shift the index for constants (the common case)
        // and emit `+ 1` for the non-constant fallback.
        SqlExpression OneBased(SqlExpression arg)
            => arg is SqlConstantExpression c
                ? _sqlExpressionFactory.Constant((int)c.Value! + 1, c.TypeMapping)
                : _sqlExpressionFactory.Add(arg, _sqlExpressionFactory.Constant(1));

        // Only a result type of exactly Geometry matches, so ElementAt<Point> is not translated.
        // The list pattern requires exactly two arguments.
        if (method.IsGenericMethod
            && method.GetGenericMethodDefinition() == _elementAtMethod
            && method.ReturnType == typeof(Geometry)
            && arguments is [var collection, var index])
        {
            // Looks up the mapping by the collection's store type, so the result carries the same
            // SDO_GEOMETRY mapping. The collection must already have a type mapping.
            var typeMapping = _typeMappingSource.FindMapping(collection.TypeMapping!.StoreType);
            if (typeMapping is not null)
            {
                // A null collection yields NULL, while the index does not propagate nullability.
                // For example, ElementAt(g, 0) becomes SDO_UTIL.EXTRACT(g, 1).
                return _sqlExpressionFactory.Function(
                    name: "SDO_UTIL.EXTRACT",
                    arguments: [collection, OneBased(index)],
                    nullable: true,
                    argumentsPropagateNullability: [true, false],
                    returnType: method.ReturnType,
                    typeMapping: typeMapping);
            }
        }

        // Null leaves the call to other translators.
        return null;
    }
}
