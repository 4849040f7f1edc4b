using System.Linq.Expressions;
using System.Text.Json;
using Microsoft.EntityFrameworkCore.Storage.Json;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;

namespace Oracle.EntityFrameworkCore.Storage.Json;

/// <summary>
/// Reads and writes geometries in JSON as their WKT strings.
/// </summary>
public sealed class OracleJsonGeometryWktReaderWriter : JsonValueReaderWriter<Geometry>
{
    private static readonly WKTReader WktReader = new();

    /// <summary>
    /// The singleton instance of this stateless reader/writer.
    /// </summary>
    public static OracleJsonGeometryWktReaderWriter Instance { get; } = new();

    private OracleJsonGeometryWktReaderWriter()
    {
    }

    /// <inheritdoc />
    public override Geometry FromJsonTyped(ref Utf8JsonReaderManager manager, object? existingObject = null)
        => WktReader.Read(manager.CurrentReader.GetString());

    /// <inheritdoc />
    public override void ToJsonTyped(Utf8JsonWriter writer, Geometry value)
        => writer.WriteStringValue(value.AsText());

    /// <inheritdoc />
    public override Expression ConstructorExpression
        => Expression.Property(null, typeof(OracleJsonGeometryWktReaderWriter).GetProperty(nameof(Instance))!);
}
