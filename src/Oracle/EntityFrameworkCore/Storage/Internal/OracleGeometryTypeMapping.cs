using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using NetTopologySuite;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.IO.Sdo;
using Oracle.EntityFrameworkCore.Storage.Json;
using Oracle.EntityFrameworkCore.Storage.ValueConversion.Internal;
using Oracle.ManagedDataAccess.Client;

namespace Oracle.EntityFrameworkCore.Storage.Internal;

/// <summary>
/// Provides an Oracle-specific storage type mapping for NetTopologySuite geometry values.
/// </summary>
/// <typeparam name="TGeometry">The .NET geometry type exposed by the NetTopologySuite mapping API.</typeparam>
/// <remarks>
/// Use <see href="https://learn.microsoft.com/ef/core/modeling/spatial">Modeling spatial data in EF Core</see> for more information.
/// </remarks>
public class OracleGeometryTypeMapping<TGeometry> : RelationalGeometryTypeMapping<TGeometry, object>
    where TGeometry : Geometry
{
    /// <summary>
    /// Initializes a new instance of the <see cref="OracleGeometryTypeMapping{TGeometry}" /> class.
    /// </summary>
    /// <param name="geometryServices"> The <see cref="NtsGeometryServices" />.</param>
    public OracleGeometryTypeMapping(NtsGeometryServices geometryServices)
        : base(
            new GeometryValueConverter<TGeometry>(
                CreateReader(geometryServices),
                CreateWriter()),
            "SDO_GEOMETRY",
            OracleJsonGeometryWktReaderWriter.Instance)
    {
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="OracleGeometryTypeMapping{TGeometry}" /> class.
    /// </summary>
    /// <param name="parameters">The <see cref="RelationalTypeMappingParameters" /> used to create the mapping.</param>
    /// <param name="converter">The converter used to translate values between the provider representation and the model representation.</param>
    protected OracleGeometryTypeMapping(RelationalTypeMappingParameters parameters, ValueConverter<TGeometry, object> converter)
        : base(parameters, converter)
    {
    }

    /// <summary>
    /// Creates a copy of this mapping using the specified type mapping parameters.
    /// </summary>
    /// <param name="parameters">Type mapping parameters.</param>
    protected override RelationalTypeMapping Clone(RelationalTypeMappingParameters parameters)
        => new OracleGeometryTypeMapping<TGeometry>(parameters, SpatialConverter);

    /// <summary>
    /// Configures the specified <see cref="DbParameter" />.
    /// </summary>
    /// <param name="parameter">Parameter.</param>
    protected override void ConfigureParameter(DbParameter parameter)
    {
        base.ConfigureParameter(parameter);

        // Set after the base call so DbType.Object replaces whatever the base configured.
        parameter.DbType = System.Data.DbType.Object;

        if (parameter is OracleParameter p)
        {
            // Names the database object type the value binds to. Only an OracleParameter gets it;
            // any other parameter type is left with DbType.Object alone.
            p.UdtTypeName = "MDSYS.SDO_GEOMETRY";
        }
    }

    /// <summary>
    /// Generates SQL for the given value.
    /// </summary>
    /// <param name="value">Value to convert.</param>
    /// <returns>SQL representation of the given value.</returns>
    protected override string GenerateNonNullSqlLiteral(object value)
    {
        if (value is Geometry geometry)
        {
            // Uses the same converter as parameters, so literals and parameters come from one
            // writer. The cast assumes the converter's provider value is an SdoGeometry.
            return ToSdoConstructorString((SdoGeometry)SpatialConverter.ConvertToProvider(geometry)!);
        }
        // Reached for a non-Geometry value, including one of the wrong runtime type.
        throw new InvalidOperationException("Invalid geometry literal.");
    }

    /// <summary>
    /// Emits the constructor arguments in a fixed order: gtype, SRID, point, element info,
    /// ordinates. A missing part becomes NULL. For example, gtype 2001, SRID 4326 and a point (1.5,
    /// 2) with no Z give "MDSYS.SDO_GEOMETRY(2001, 4326, MDSYS.SDO_POINT_TYPE(1.5, 2, NULL), NULL,
    /// NULL)".
    /// </summary>
    private static string ToSdoConstructorString(SdoGeometry sdo)
    {
        var sb = new StringBuilder();
        sb.Append("MDSYS.SDO_GEOMETRY(");
        // Invariant formatting keeps numbers independent of the current culture, so the SQL does
        // not change with locale.
        sb.Append(sdo.SdoGtype.HasValue ? FormattableString.Invariant($"{sdo.SdoGtype}") : "NULL").Append(", ");
        sb.Append(sdo.Sdo_Srid.HasValue ? FormattableString.Invariant($"{sdo.Sdo_Srid}") : "NULL").Append(", ");

        if (sdo.Point is not null)
        {
            // The object cast lets the conditional mix a number and the string "NULL". Invariant
            // formatting keeps 1.5 from becoming "1,5", which would read as two arguments.
            sb.Append(FormattableString.Invariant($"MDSYS.SDO_POINT_TYPE({sdo.Point.X}, {sdo.Point.Y}, {(sdo.Point.Z.HasValue ? (object)sdo.Point.Z : "NULL")})"));
        }
        else
        {
            sb.Append("NULL");
        }

        sb.Append(", ");

        if (sdo.ElemArray is not null)
        {
            // Each element is formatted with the invariant culture for the same reason as the
            // point values.
            sb.Append($"MDSYS.SDO_ELEM_INFO_ARRAY({string.Join(", ", sdo.ElemArray.Select(v => v.ToString(CultureInfo.InvariantCulture)))})");
        }
        else
        {
            sb.Append("NULL");
        }

        sb.Append(", ");

        if (sdo.OrdinatesArray is not null)
        {
            sb.Append($"MDSYS.SDO_ORDINATE_ARRAY({string.Join(", ", sdo.OrdinatesArray.Select(v => v.ToString(CultureInfo.InvariantCulture)))})");
        }
        else
        {
            sb.Append("NULL");
        }

        sb.Append(")");

        return sb.ToString();
    }

    /// <summary>
    /// Gets the <see cref="MethodInfo" /> to read a value from the DbDataReader.
    /// </summary>
    /// <returns>The constructed method.</returns>
    public override MethodInfo GetDataReaderMethod()
    {
        // Reads the column as object. The spatial converter, whose provider type is object, then
        // turns that value into TGeometry.
        return typeof(DbDataReader)
            .GetRuntimeMethod(nameof(DbDataReader.GetFieldValue), [typeof(int)])!
            .MakeGenericMethod(typeof(object));
    }

    private static OracleGeometryReader CreateReader(NtsGeometryServices services)
        => new OracleGeometryReader(services);

    private static OracleGeometryWriter CreateWriter()
        => new OracleGeometryWriter();

    /// <summary>
    /// Get WKT
    /// </summary>
    /// <param name="value">Value to convert.</param>
    /// <returns>WKT</returns>
    protected override string AsText(object value)
        => ((Geometry)value).AsText();

    /// <summary>
    /// Get SRID.
    /// </summary>
    /// <param name="value">Value to convert.</param>
    /// <returns>SRID.</returns>
    protected override int GetSrid(object value)
        => ((Geometry)value).SRID;

    /// <summary>
    /// Gets the type of the WKT reader.
    /// </summary>
    /// <value>The type of the WKT reader.</value>
    protected override Type WktReaderType { get; }
        = typeof(WKTReader);
}
