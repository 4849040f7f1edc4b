// Prints the Oracle Spatial SQL of a few spatial LINQ queries, and a geometry column's store type.
// No Oracle Database runs here: the provider and driver are the stand-ins in stubs/.
using Microsoft.EntityFrameworkCore;
using NetTopologySuite.Geometries;
using NetTopologySuite.Operation.Union;

using var db = new CityContext();

Console.WriteLine("-- Area of each district:");
Console.WriteLine(db.Districts.Select(d => d.Shape.Area).ToQueryString());

var station = new Point(2.35, 48.85) { SRID = 4326 };
Console.WriteLine("\n-- Districts within 1000 of the station:");
Console.WriteLine(db.Districts.Where(d => d.Shape.IsWithinDistance(station, 1000)).Select(d => d.Name).ToQueryString());

Console.WriteLine("\n-- Union of the districts of each city:");
Console.WriteLine(db.Districts.GroupBy(d => d.City).Select(g => UnaryUnionOp.Union(g.Select(d => d.Shape))).ToQueryString());

var column = db.Model.FindEntityType(typeof(District))!.FindProperty(nameof(District.Shape))!.GetColumnType();
Console.WriteLine($"\n-- Store type of District.Shape: {column}");

/// <summary>A city district.</summary>
public class District
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public string City { get; set; } = "";
    public Polygon Shape { get; set; } = null!;
    public Point Center { get; set; } = null!;
}

/// <summary>A context with geometry columns, configured as an application would.</summary>
public class CityContext : DbContext
{
    public DbSet<District> Districts => Set<District>();

    protected override void OnConfiguring(DbContextOptionsBuilder options)
        => options.UseOracle("User Id=city;Data Source=localhost:1521/FREEPDB1", o => o.UseNetTopologySuite());
}
