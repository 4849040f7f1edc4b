// Replacement for NetTopologySuite.IO.Oracle (not served here): Oracle's SDO_GEOMETRY object.
namespace NetTopologySuite.IO.Sdo;

/// <summary>
/// The five attributes of an SDO_GEOMETRY; a missing one is null.
/// </summary>
public class SdoGeometry
{
    /// <summary>SDO_GTYPE: dimensions × 1000 + geometry type.</summary>
    public int? SdoGtype { get; set; }

    /// <summary>SDO_SRID: the spatial reference system.</summary>
    public int? Sdo_Srid { get; set; }

    /// <summary>SDO_POINT: the coordinates of a single point.</summary>
    public SdoPoint? Point { get; set; }

    /// <summary>SDO_ELEM_INFO: triplets of ordinate offset (from 1), element type and interpretation.</summary>
    public int[]? ElemArray { get; set; }

    /// <summary>SDO_ORDINATES: the coordinates of every element, one after another.</summary>
    public double[]? OrdinatesArray { get; set; }
}
