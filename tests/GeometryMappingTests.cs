/*
 * Tests the geometry type mapping that a configured SpatialContext resolves: column types, binding
 * values as SDO objects, SQL literals, reading values back, JSON and code literals. Each test gets
 * the mapping through Mapping, which builds a throwaway context only to reach its type mapping
 * source. The returned mapping is still used after that context is disposed.
 */
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq.Expressions;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Storage;
using NetTopologySuite.Geometries;
using NetTopologySuite.IO.Sdo;
using Oracle.ManagedDataAccess.Client;

namespace Tests;

public class GeometryMappingTests
{
    /// <summary>
    /// Geometries made by this factory carry SRID 4326, which is what the SDO literal and the
    /// round-trip checks expect.
    /// </summary>
    private static readonly GeometryFactory Factory = new(new PrecisionModel(), 4326);

    /// <summary>
    /// The shell has 5 points and the hole has 4, which sets the offsets in the expected SDO
    /// literal below.
    /// </summary>
    private static readonly Polygon PolygonWithHole = Factory.CreatePolygon(
        Factory.CreateLinearRing([new(0, 0), new(10, 0), new(10, 10), new(0, 10), new(0, 0)]),
        [Factory.CreateLinearRing([new(1, 1), new(2, 1), new(2, 2), new(1, 1)])]);

    private static RelationalTypeMapping Mapping(Type clrType)
    {
        using var context = new SpatialContext();
        return context.GetService<IRelationalTypeMappingSource>().FindMapping(clrType)!;
    }

    [Fact]
    public void Geometry_columns_and_the_store_type_map_to_SDO_GEOMETRY()
    {
        using var context = new SpatialContext();
        var feature = context.Model.FindEntityType(typeof(Feature))!;

        Assert.All([nameof(Feature.Location), nameof(Feature.Shape), nameof(Feature.Area)],
            name => Assert.Equal("SDO_GEOMETRY", feature.FindProperty(name)!.GetColumnType()));
        Assert.Equal(typeof(Geometry), context.GetService<IRelationalTypeMappingSource>().FindMapping("sdo_geometry")!.ClrType);
    }

    [Fact]
    public void A_parameter_binds_an_SdoGeometry_as_MDSYS_SDO_GEOMETRY()
    {
        // The point is built directly rather than through Factory, so its SRID is set by hand.
        var parameter = Assert.IsType<OracleParameter>(
            Mapping(typeof(Point)).CreateParameter(new OracleCommand(), "p", new Point(1.5, 2) { SRID = 4326 }));

        Assert.Equal(DbType.Object, parameter.DbType);
        Assert.Equal("MDSYS.SDO_GEOMETRY", parameter.UdtTypeName);
        var sdo = Assert.IsType<SdoGeometry>(parameter.Value);
        // 2001 is the SDO_GTYPE of a two-dimensional point; the coordinates land in SDO_POINT.
        Assert.Equal((2001, 4326, 1.5, 2.0), (sdo.SdoGtype, sdo.Sdo_Srid, sdo.Point!.X, sdo.Point.Y));
    }

    [Fact]
    public void Literals_are_SDO_GEOMETRY_constructors_in_any_culture()
    {
        // EF.Constant makes the polygon render inline as a literal instead of becoming a
        // parameter.
        var sql = SpatialContext.Sql(q => q.Where(f => f.Shape.Intersects(EF.Constant(PolygonWithHole))).Select(f => f.Id));
        // The element info shows the offsets: the exterior ring starts at ordinate 1, and 5 shell
        // points times 2 ordinates is 10, so the hole (2003) starts at 11.
        Assert.Contains("MDSYS.SDO_GEOMETRY(2003, 4326, NULL, MDSYS.SDO_ELEM_INFO_ARRAY(1, 1003, 1, 11, 2003, 1), "
            + "MDSYS.SDO_ORDINATE_ARRAY(0, 0, 10, 0, 10, 10, 0, 10, 0, 0, 1, 1, 2, 1, 2, 2, 1, 1))", sql);

        var culture = CultureInfo.CurrentCulture;
        // de-DE writes 1.5 as "1,5", so this checks that the literal uses invariant formatting. A
        // point with no SRID set is written with SDO_SRID NULL.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            Assert.Equal("MDSYS.SDO_GEOMETRY(2001, NULL, MDSYS.SDO_POINT_TYPE(1.5, 2, NULL), NULL, NULL)",
                Mapping(typeof(Point)).GenerateSqlLiteral(new Point(1.5, 2)));
        }
        finally
        {
            // Restored in finally so a failed assertion does not leave later tests on this thread
            // running under German culture.
            CultureInfo.CurrentCulture = culture;
        }

        // A value that is not a geometry, here a WKT string, is rejected instead of being written.
        Assert.Throws<InvalidOperationException>(() => Mapping(typeof(Point)).GenerateSqlLiteral("POINT (1 2)"));
    }

    [Fact]
    public void Values_read_back_from_a_data_reader_equal_those_written()
    {
        Geometry[] geometries =
        [
            PolygonWithHole,
            Factory.CreatePoint(new CoordinateZ(1, 2, 3)),
            Factory.CreateMultiPointFromCoords([new(1, 2), new(3, 4)])
        ];
        var mapping = Mapping(typeof(Geometry));
        var table = new DataTable();
        table.Columns.Add("Value", typeof(object));
        // Each row holds the SdoGeometry object that a parameter would carry.
        foreach (var geometry in geometries)
        {
            // Written as a parameter binds it, then read as a query's materializer reads it.
            table.Rows.Add(mapping.CreateParameter(new OracleCommand(), "p", geometry).Value);
        }

        var reader = Expression.Parameter(typeof(DbDataReader));
        // This reproduces the materializer's read: the mapping's reader method on column 0,
        // wrapped by its customization, compiled into a delegate.
        var read = Expression.Lambda<Func<DbDataReader, Geometry>>(
            mapping.CustomizeDataReaderExpression(Expression.Call(reader, mapping.GetDataReaderMethod(), Expression.Constant(0))),
            reader).Compile();
        // The reader returns the rows in the order they were added, so each Read lines up with the
        // matching geometry.
        using var dataReader = table.CreateDataReader();
        foreach (var geometry in geometries)
        {
            dataReader.Read();
            var value = read(dataReader);
            Assert.True(geometry.EqualsExact(value), $"{geometry} came back as {value}");
            // SRID and the first coordinate's Z are compared separately, so losing either fails
            // the test, including the Z of 3 on the point.
            Assert.Equal((geometry.SRID, geometry.Coordinate.Z), (value.SRID, value.Coordinate.Z));
        }
    }

    [Fact]
    public void Json_holds_the_WKT_string()
    {
        var json = Mapping(typeof(Point)).JsonValueReaderWriter!;

        // The JSON form is the WKT text as a quoted JSON string.
        Assert.Equal("\"POINT (1 2)\"", json.ToJsonString(new Point(1, 2)));
        Assert.Equal(new Point(1, 2), json.FromJsonString("\"POINT (1 2)\""));
    }

    [Fact]
    public void A_code_literal_builds_the_point_with_its_SRID()
    {
        var literal = Mapping(typeof(Point)).GenerateCodeLiteral(new Point(1, 2) { SRID = 4326 });
        // The generated expression is boxed, compiled and run, so the test checks the object it
        // actually builds rather than its source text.
        var point = Assert.IsType<Point>(Expression.Lambda<Func<object>>(Expression.Convert(literal, typeof(object))).Compile()());

        Assert.Equal((1.0, 2.0, 4326), (point.X, point.Y, point.SRID));
    }
}
