using Microsoft.EntityFrameworkCore;
using NetTopologySuite.Geometries;
using Oracle.EntityFrameworkCore.Infrastructure;

namespace Tests;

/// <summary>A row with a column of each geometry type that the tests query.</summary>
public class Feature
{
    public int Id { get; set; }
    public string Group { get; set; } = "";
    public Polygon Shape { get; set; } = null!;
    public Point Location { get; set; } = null!;
    public LineString Path { get; set; } = null!;
    public MultiPoint Stops { get; set; } = null!;
    public GeometryCollection Parts { get; set; } = null!;
    public MultiPolygon Parcels { get; set; } = null!;
    public Geometry Area { get; set; } = null!;
}

/// <summary>A context configured as an application would, with UseOracle and UseNetTopologySuite.</summary>
public class SpatialContext(Action<OracleDbContextOptionsBuilder>? oracleOptions = null, IServiceProvider? internalServiceProvider = null)
    : DbContext
{
    public DbSet<Feature> Features => Set<Feature>();

    protected override void OnConfiguring(DbContextOptionsBuilder options)
    {
        options.UseOracle("Data Source=localhost/FREEPDB1", oracleOptions ?? (o => o.UseNetTopologySuite()));
        if (internalServiceProvider is not null)
        {
            options.UseInternalServiceProvider(internalServiceProvider);
        }
    }

    /// <summary>The SQL of a query over the features of a context with the given Oracle options.</summary>
    public static string Sql<T>(Func<IQueryable<Feature>, IQueryable<T>> query, Action<OracleDbContextOptionsBuilder>? oracleOptions = null)
    {
        using var context = new SpatialContext(oracleOptions);
        return query(context.Features).ToQueryString();
    }
}
