using Microsoft.EntityFrameworkCore.Storage.ValueConversion;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO;
using NetTopologySuite.IO.Sdo;

namespace Oracle.EntityFrameworkCore.Storage.ValueConversion.Internal;

/// <summary>
/// Converts NetTopologySuite geometries to and from the SDO_GEOMETRY objects that the driver binds.
/// </summary>
/// <typeparam name="TGeometry">The geometry type.</typeparam>
public class GeometryValueConverter<TGeometry> : ValueConverter<TGeometry, object>
    where TGeometry : Geometry
{
    /// <summary>
    /// Initializes a new instance of the <see cref="GeometryValueConverter{TGeometry}" /> class.
    /// </summary>
    /// <param name="reader">The reader of provider values.</param>
    /// <param name="writer">The writer of provider values.</param>
    public GeometryValueConverter(OracleGeometryReader reader, OracleGeometryWriter writer)
        : base(
            g => writer.Write(g),
            o => (TGeometry)reader.Read((SdoGeometry)o))
    {
    }
}
