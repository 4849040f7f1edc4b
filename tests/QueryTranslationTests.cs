/*
 * Checks the SQL that SpatialContext.Sql renders for queries over Feature's geometry columns. It
 * covers tolerance options, translations of members, methods, element access and group aggregates
 * to Oracle SDO attributes and functions, a translation that depends on the database version, and
 * service registration. Every query is only rendered with ToQueryString; none is executed. Passing
 * Oracle options to Sql replaces the default that calls UseNetTopologySuite(), so a test that sets
 * other options must call it again.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Query;
using Microsoft.EntityFrameworkCore.Storage;
using Microsoft.Extensions.DependencyInjection;
using NetTopologySuite.Algorithm;
using NetTopologySuite.Geometries;
using NetTopologySuite.Geometries.Utilities;
using NetTopologySuite.Operation.Union;
using Oracle.EntityFrameworkCore.Infrastructure.Internal;
using Oracle.EntityFrameworkCore.Query.Internal;
using Oracle.EntityFrameworkCore.Storage.Internal;
using static Tests.SpatialContext;

namespace Tests;

public class QueryTranslationTests
{
    [Fact]
    public void Each_context_gets_its_own_tolerance_and_the_last_call_wins()
    {
        // With no argument the tolerance is 0.005, and it appears as the last argument of SDO_GEOM
        // functions.
        Assert.Contains("SDO_GEOM.SDO_AREA(\"f\".\"Shape\", 0.005)", Sql(q => q.Select(f => f.Shape.Area)));
        Assert.Contains("SDO_GEOM.SDO_AREA(\"f\".\"Shape\", 0.1)", Sql(q => q.Select(f => f.Shape.Area), o => o.UseNetTopologySuite(0.1)));
        // When the call is chained, 0.2 replaces 0.1. Each Sql call builds its own context, so one
        // context's tolerance does not reach the next.
        Assert.Contains("SDO_GEOM.SDO_AREA(\"f\".\"Shape\", 0.2)", Sql(q => q.Select(f => f.Shape.Area), o => o.UseNetTopologySuite(0.1).UseNetTopologySuite(0.2)));
    }

    [Theory]
    [InlineData(0.0)]
    [InlineData(-1.0)]
    [InlineData(double.NaN)]
    public void A_tolerance_that_is_not_positive_throws(double tolerance)
        => Assert.Throws<ArgumentException>(() => Sql(q => q, o => o.UseNetTopologySuite(tolerance)));

    [Fact]
    public void Members_translate_to_SDO_attributes_and_functions()
    {
        var sql = Sql(q => q.Select(f => new
        {
            f.Location.X, f.Shape.Area, f.Path.Length, f.Shape.SRID, f.Shape.IsEmpty, f.Shape.OgcGeometryType,
            Vertices = f.Path.Count, Points = f.Stops.Count, Elements = f.Parts.Count
        }));

        // X reads SDO_POINT.X when it is set. Otherwise it falls back to the X of the first vertex
        // from SDO_UTIL.GETVERTICES, as the next assertion shows.
        Assert.Contains("WHEN \"f\".\"Location\".SDO_POINT.X IS NOT NULL THEN \"f\".\"Location\".SDO_POINT.X", sql);
        // The expected SQL contains literal "\n" line breaks and indentation, so these assertions
        // depend on the exact formatting of the generated SQL.
        Assert.Contains("SELECT X\n        FROM (SDO_UTIL.GETVERTICES(\"f\".\"Location\")) AS \"v\"\n        WHERE ROWNUM = 1", sql);
        Assert.Contains("SDO_GEOM.SDO_AREA(\"f\".\"Shape\", 0.005) AS \"Area\"", sql);
        Assert.Contains("SDO_GEOM.SDO_LENGTH(\"f\".\"Path\", 0.005) AS \"Length\"", sql);
        Assert.Contains("\"f\".\"Shape\".SDO_SRID AS \"SRID\"", sql);
        Assert.Contains("WHEN \"f\".\"Shape\".SDO_GTYPE IS NULL THEN 1", sql);
        // IsEmpty is true when SDO_GTYPE is null, or when the point, element info and ordinates
        // are all null.
        Assert.Contains("WHEN \"f\".\"Shape\".SDO_POINT IS NULL AND \"f\".\"Shape\".SDO_ELEM_INFO IS NULL AND \"f\".\"Shape\".SDO_ORDINATES IS NULL THEN 1", sql);
        // OgcGeometryType is a CASE on SDO_GTYPE, running from 2001 → 1 (point) to 2007 → 6, per
        // the next assertion.
        Assert.Contains("CASE \"f\".\"Shape\".SDO_GTYPE\n    WHEN 2001 THEN 1", sql);
        Assert.Contains("WHEN 2007 THEN 6\nEND AS \"OgcGeometryType\"", sql);
        Assert.Contains("SDO_UTIL.GETNUMVERTICES(\"f\".\"Path\") AS \"Vertices\"", sql);
        Assert.Contains("SDO_UTIL.GETNUMVERTICES(\"f\".\"Stops\") AS \"Points\"", sql);
        // Count becomes a vertex count for a LineString and a MultiPoint, but an element count for
        // a GeometryCollection.
        Assert.Contains("SDO_UTIL.GETNUMELEM(\"f\".\"Parts\") AS \"Elements\"", sql);
    }

    [Fact]
    public void Methods_translate_with_captured_values_as_parameters()
    {
        var station = new Point(1, 2) { SRID = 4326 };
        var distance = 5.0;
        var mask = "T*****FF*";
        var sql = Sql(q => q.Select(f => new
        {
            Distance = f.Location.Distance(station),
            Near = f.Location.IsWithinDistance(station, distance),
            Intersects = f.Shape.Intersects(station),
            Within = f.Location.Within(f.Shape),
            Related = f.Shape.Relate(station, mask),
            Buffer = f.Shape.Buffer(2),
            Text = f.Shape.AsText(),
            First = f.Parts.GetGeometryN(0),
            Hole = f.Shape.GetInteriorRingN(0)
        }));

        // Captured locals become parameters named after the variables, and a geometry is bound as
        // an SdoGeometry with DbType Object.
        Assert.Contains("-- @station='NetTopologySuite.IO.Sdo.SdoGeometry' (DbType = Object)", sql);
        Assert.Contains("SDO_GEOM.SDO_DISTANCE(\"f\".\"Location\", @station, 0.005) AS \"Distance\"", sql);
        // The distance and the mask are joined to their keywords in SQL ('distance=' + @distance),
        // not formatted into the string in .NET.
        Assert.Contains("SDO_WITHIN_DISTANCE(\"f\".\"Location\", @station, 'distance=' + @distance) = 'TRUE' AS \"Near\"", sql);
        Assert.Contains("WHEN SDO_RELATE(\"f\".\"Shape\", @station, 'mask=ANYINTERACT') = 'TRUE' THEN 1", sql);
        // Location.Within(Shape) is written with the arguments swapped, as SDO_CONTAINS(Shape,
        // Location).
        Assert.Contains("WHEN SDO_CONTAINS(\"f\".\"Shape\", \"f\".\"Location\") = 'TRUE' THEN 1", sql);
        Assert.Contains("WHEN SDO_RELATE(\"f\".\"Shape\", @station, 'mask=' + @mask) = 'TRUE' THEN 1", sql);
        // The constant 2 stays inline; only captured variables become parameters.
        Assert.Contains("SDO_GEOM.SDO_BUFFER(\"f\".\"Shape\", 2, 0.005) AS \"Buffer\"", sql);
        Assert.Contains("SDO_UTIL.TO_WKTGEOMETRY(\"f\".\"Shape\") AS \"Text\"", sql);
        Assert.Contains("SDO_UTIL.EXTRACT(\"f\".\"Parts\", 1) AS \"First\"", sql);
        // Zero-based .NET indices become one-based: GetInteriorRingN(0) is element 1, ring 2,
        // since ring 1 is the exterior.
        Assert.Contains("SDO_UTIL.EXTRACT(\"f\".\"Shape\", 1, 2) AS \"Hole\"", sql);
    }

    [Fact]
    public void Reverse_translates_only_under_Oracle_23()
    {
        Assert.Contains("SDO_UTIL.REVERSE_LINESTRING(\"f\".\"Path\")", Sql(q => q.Select(f => f.Path.Reverse())));
        // Under version 19 compatibility no REVERSE appears anywhere in the SQL.
        // UseNetTopologySuite is chained because this lambda replaces the default options.
        Assert.DoesNotContain("REVERSE", Sql(q => q.Select(f => f.Path.Reverse()),
            o => o.UseOracleSQLCompatibility(OracleSQLCompatibility.DatabaseVersion19).UseNetTopologySuite()));
    }

    [Fact]
    public void ElementAt_extracts_the_one_based_element()
    {
        var sql = Sql(q => q.Select(f => new { Part = f.Parts.ElementAt(0), Parcel = f.Parcels.ElementAt(0) }));

        Assert.Contains("SDO_UTIL.EXTRACT(\"f\".\"Parts\", 1) AS \"Part\"", sql);
        // ElementAt(0) becomes SDO_UTIL.EXTRACT at 1, for a GeometryCollection and for a
        // MultiPolygon alike.
        Assert.Contains("SDO_UTIL.EXTRACT(\"f\".\"Parcels\", 1) AS \"Parcel\"", sql);
    }

    [Fact]
    public void Aggregates_over_a_group_translate_to_SDO_AGGR_functions_and_keep_its_filter()
    {
        var sql = Sql(q => q.GroupBy(f => f.Group).Select(g => new
        {
            Union = UnaryUnionOp.Union(g.Select(f => f.Shape)),
            Hull = ConvexHull.Create(g.Select(f => f.Location)),
            Bounds = EnvelopeCombiner.CombineAsGeometry(g.Where(f => f.Id > 3).Select(f => f.Area))
        }));

        Assert.Contains("SDO_AGGR_UNION(SDOAGGRTYPE(\"f\".\"Shape\", 0.005)) AS \"Union\"", sql);
        Assert.Contains("SDO_AGGR_CONVEXHULL(SDOAGGRTYPE(\"f\".\"Location\", 0.005)) AS \"Hull\"", sql);
        // The group's Where filter becomes a CASE inside the aggregate, so rows with Id 3 or lower
        // feed NULL. Unlike union and convex hull, the bounding-box aggregate takes no SDOAGGRTYPE
        // tolerance wrapper.
        Assert.Contains("SDO_AGGR_MBR(CASE\n    WHEN \"f\".\"Id\" > 3 THEN \"f\".\"Area\"\nEND) AS \"Bounds\"", sql);
    }

    [Fact]
    public void AddEntityFrameworkOracleNetTopologySuite_serves_an_internal_service_provider_once()
    {
        var services = new ServiceCollection();
        // Registers the core Oracle provider services first, as the internal service provider used
        // below needs them.
        new OracleOptionsExtension().ApplyServices(services);
        // The second call must not add duplicate registrations; the Assert.Single checks below
        // count each plugin service.
        services.AddEntityFrameworkOracleNetTopologySuite().AddEntityFrameworkOracleNetTopologySuite();

        Assert.Single(services, d => d.ServiceType == typeof(IRelationalTypeMappingSourcePlugin));
        Assert.Single(services, d => d.ServiceType == typeof(IMethodCallTranslatorPlugin));
        Assert.Single(services, d => d.ServiceType == typeof(IAggregateMethodCallTranslatorPlugin));
        Assert.Single(services, d => d.ServiceType == typeof(IMemberTranslatorPlugin));

        // The options lambda is empty and never calls UseNetTopologySuite. Area still translates
        // with tolerance 0.005 because the spatial plugins come from this service provider.
        using var context = new SpatialContext(_ => { }, services.BuildServiceProvider());
        Assert.Contains("SDO_GEOM.SDO_AREA(\"f\".\"Shape\", 0.005)", context.Features.Select(f => f.Shape.Area).ToQueryString());
    }
}
