// Replacement for NetTopologySuite.IO.Oracle (not served here): reads geometries from Oracle's
// published SDO_GEOMETRY layout.
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Sdo;

namespace NetTopologySuite.IO;

/// <summary>
/// Reads an <see cref="SdoGeometry" /> as a <see cref="Geometry" />.
/// </summary>
/// <param name="services">The services whose factory makes the geometries.</param>
public class OracleGeometryReader(NtsGeometryServices services)
{
    /// <summary>
    /// Reads the geometry; one with no SDO_GTYPE is an empty geometry.
    /// </summary>
    /// <param name="sdo">The SDO_GEOMETRY.</param>
    /// <returns>The geometry, with the factory for its SRID.</returns>
    public Geometry Read(SdoGeometry sdo)
    {
        var factory = services.CreateGeometryFactory(sdo.Sdo_Srid ?? 0);
        if (sdo.SdoGtype is not { } gtype)
        {
            return factory.CreateGeometryCollection();
        }

        var dimensions = gtype / 1000;
        if (sdo.Point is { } p)
        {
            return factory.CreatePoint(p.Z is { } z ? new CoordinateZ(p.X, p.Y, z) : new Coordinate(p.X, p.Y));
        }

        var elements = sdo.ElemArray!;
        var ordinates = sdo.OrdinatesArray!;
        var parts = new List<Geometry>();
        for (var i = 0; i < elements.Length; i += 3)
        {
            // An element's ordinates run up to the next element's offset, or to the end.
            var start = elements[i] - 1;
            var end = i + 3 < elements.Length ? elements[i + 3] - 1 : ordinates.Length;
            var coordinates = new Coordinate[(end - start) / dimensions];
            for (var j = 0; j < coordinates.Length; j++)
            {
                var k = start + j * dimensions;
                coordinates[j] = dimensions == 3
                    ? new CoordinateZ(ordinates[k], ordinates[k + 1], ordinates[k + 2])
                    : new Coordinate(ordinates[k], ordinates[k + 1]);
            }

            switch (elements[i + 1])
            {
                case 1:
                    parts.AddRange(coordinates.Select(factory.CreatePoint));
                    break;
                case 2:
                    parts.Add(factory.CreateLineString(coordinates));
                    break;
                case 1003:
                    parts.Add(factory.CreatePolygon(coordinates));
                    break;
                case 2003:
                    // A hole belongs to the polygon that its exterior ring began.
                    var polygon = (Polygon)parts[^1];
                    parts[^1] = factory.CreatePolygon(polygon.Shell, [.. polygon.Holes, factory.CreateLinearRing(coordinates)]);
                    break;
            }
        }

        return (gtype % 100) switch
        {
            1 or 2 or 3 => parts[0],
            5 => factory.CreateMultiPoint(parts.Cast<Point>().ToArray()),
            6 => factory.CreateMultiLineString(parts.Cast<LineString>().ToArray()),
            7 => factory.CreateMultiPolygon(parts.Cast<Polygon>().ToArray()),
            _ => factory.CreateGeometryCollection([.. parts])
        };
    }
}
