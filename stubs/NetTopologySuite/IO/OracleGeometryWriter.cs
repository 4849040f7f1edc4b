// Replacement for NetTopologySuite.IO.Oracle (not served here): writes geometries in Oracle's
// published SDO_GEOMETRY layout.
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Sdo;

namespace NetTopologySuite.IO;

/// <summary>
/// Writes a <see cref="Geometry" /> as an <see cref="SdoGeometry" />.
/// </summary>
public class OracleGeometryWriter
{
    /// <summary>
    /// Writes the geometry; an empty one has all five attributes null.
    /// </summary>
    /// <param name="geometry">The geometry.</param>
    /// <returns>Its SDO_GEOMETRY.</returns>
    public SdoGeometry Write(Geometry geometry)
    {
        if (geometry.IsEmpty)
        {
            return new SdoGeometry();
        }

        var dimensions = geometry.Coordinates.Any(c => !double.IsNaN(c.Z)) ? 3 : 2;
        var sdo = new SdoGeometry
        {
            SdoGtype = dimensions * 1000 + geometry.OgcGeometryType switch
            {
                OgcGeometryType.Point => 1,
                OgcGeometryType.LineString => 2,
                OgcGeometryType.Polygon => 3,
                OgcGeometryType.MultiPoint => 5,
                OgcGeometryType.MultiLineString => 6,
                OgcGeometryType.MultiPolygon => 7,
                _ => 4
            },
            Sdo_Srid = geometry.SRID == 0 ? null : geometry.SRID
        };

        if (geometry is Point point)
        {
            sdo.Point = new SdoPoint { X = point.X, Y = point.Y, Z = dimensions == 3 ? point.Z : null };
            return sdo;
        }

        var elements = new List<int>();
        var ordinates = new List<double>();
        AddElements(geometry, dimensions, elements, ordinates);
        sdo.ElemArray = [.. elements];
        sdo.OrdinatesArray = [.. ordinates];
        return sdo;
    }

    private static void AddElements(Geometry geometry, int dimensions, List<int> elements, List<double> ordinates)
    {
        switch (geometry)
        {
            case Point point:
                AddElement(1, 1, [point.Coordinate]);
                break;
            case MultiPoint multiPoint:
                // A point cluster: one element whose interpretation is the number of points.
                AddElement(1, multiPoint.NumGeometries, multiPoint.Coordinates);
                break;
            case LineString line:
                AddElement(2, 1, line.Coordinates);
                break;
            case Polygon polygon:
                AddElement(1003, 1, polygon.ExteriorRing.Coordinates);
                foreach (var hole in polygon.InteriorRings)
                {
                    AddElement(2003, 1, hole.Coordinates);
                }

                break;
            case GeometryCollection collection:
                foreach (var part in collection.Geometries.Where(g => !g.IsEmpty))
                {
                    AddElements(part, dimensions, elements, ordinates);
                }

                break;
        }

        void AddElement(int etype, int interpretation, Coordinate[] coordinates)
        {
            elements.AddRange([ordinates.Count + 1, etype, interpretation]);
            foreach (var c in coordinates)
            {
                ordinates.Add(c.X);
                ordinates.Add(c.Y);
                if (dimensions == 3)
                {
                    ordinates.Add(c.Z);
                }
            }
        }
    }
}
