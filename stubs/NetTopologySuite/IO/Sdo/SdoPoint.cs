// Replacement for NetTopologySuite.IO.Oracle (not served here): Oracle's SDO_POINT_TYPE object.
namespace NetTopologySuite.IO.Sdo;

/// <summary>
/// The coordinates of a single point, Z null for two dimensions.
/// </summary>
public class SdoPoint
{
    /// <summary>The X ordinate.</summary>
    public double X { get; set; }

    /// <summary>The Y ordinate.</summary>
    public double Y { get; set; }

    /// <summary>The Z ordinate, or null.</summary>
    public double? Z { get; set; }
}
