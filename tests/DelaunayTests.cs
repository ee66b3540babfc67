/*
 * xUnit tests for the Delaunay class and its Triangle helpers. Each mesh is built in a frame from
 * (0,0) to a given corner. Meshes are compared as sorted lists of corner strings rounded to four
 * places, so neither triangle order nor corner order affects a comparison. The tests cover point
 * insertion, removal of the outer triangle, renumbering, point lookup, fault cutting with both
 * Fracture and FractureA, and the circumcentre, segment and ray routines.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using TALDANEX.Math.Graph3D;
using Xunit;

namespace Triangulation.Tests
{
    public class DelaunayTests
    {
        static Delaunay.PointD P(double x, double y, double z)
        {
            return new Delaunay.PointD(x, y, z);
        }

        /// <summary>
        /// A corner as "x y z", rounded to four places.
        /// </summary>
        static string Xyz(Delaunay.Vertex v)
        {
            return string.Format(CultureInfo.InvariantCulture, "{0:0.####} {1:0.####} {2:0.####}", v.X, v.Y, v.Z);
        }

        static string Corners(Delaunay.Triangle Tri)
        {
            // Sorting the corner strings makes the result the same whatever order the triangle
            // keeps its corners in.
            return string.Join(" | ", Tri.Vertexes.Select(Xyz).OrderBy(c => c));
        }

        static List<string> Mesh(Delaunay delaunay)
        {
            // Sorting the triangle strings makes two meshes compare equal regardless of triangle
            // order.
            return delaunay.GetTriangles().Select(Corners).OrderBy(c => c).ToList();
        }

        // A convex quad whose Delaunay diagonal is (0,0)-(9,7).
        static readonly Delaunay.PointD[] Quad = { P(0, 0, 1), P(10, 0, 2), P(9, 7, 3), P(0, 10, 4) };

        /// <summary>
        /// The frame's lower corner is always the origin, and the outer triangle is left in place
        /// for the caller to remove.
        /// </summary>
        static Delaunay Triangulate(double XHigh, double YHigh, params Delaunay.PointD[] Points)
        {
            Delaunay delaunay = new Delaunay(0, 0, XHigh, YHigh);
            delaunay.AddDelaunayPoints(Points);
            return delaunay;
        }

        [Fact]
        public void AddDelaunayPoints_MakesEmptyCircleMeshInsideTheFrame()
        {
            Delaunay delaunay = Triangulate(10, 10, P(1, 1, 1), P(9, 2, 2), P(5, 9, 3), P(4, 4, 4), P(8, 7, 5), P(2, 6, 6));
            List<Delaunay.Triangle> triangles = delaunay.GetTriangles();
            // With six points strictly inside the outer triangle, the count is 2n+1 = 13. The
            // distinct corners are the six points plus the outer triangle's three.
            Assert.Equal(2 * 6 + 1, triangles.Count);

            List<Delaunay.Vertex> all = triangles.SelectMany(t => t.Vertexes).Distinct().ToList();
            Assert.Equal(6 + 3, all.Count);
            // This is the empty-circle test: every vertex that is not a corner of t must lie at
            // least the radius from its circumcentre, within 1e-9.
            foreach (Delaunay.Triangle t in triangles)
                foreach (Delaunay.Vertex v in all.Where(v => !t.IsContainVertex(v)))
                    Assert.True(Delaunay.Vertex.Length(v, t.CircumCircleOrigin) > t.Radius - 1e-9, v + " lies in the circumcircle of " + Corners(t));
        }

        [Fact]
        public void AddDelaunayPoints_IgnoresFewerThanThreeAndSkipsAnAdjacentRepeat()
        {
            // With only two points no insertion happens, so the outer triangle is the only one.
            Assert.Single(Triangulate(10, 10, P(1, 1, 1), P(9, 2, 2)).GetTriangles());

            // (9,2,7) repeats the X,Y of the point just before it and is skipped. GetVertexes then
            // counts 3 points, while the triangles, outer one included, number 2·3+1 = 7.
            Delaunay delaunay = Triangulate(10, 10, P(1, 1, 1), P(9, 2, 2), P(9, 2, 7), P(5, 9, 3));
            Assert.Equal(3, delaunay.GetVertexes().Count);
            Assert.Equal(7, delaunay.GetTriangles().Count);
        }

        [Fact]
        public void AddDelaunayPoints_KeepsAPointThatLiesOnAnEdge()
        {
            // (1,1) lies on whichever diagonal the four corners get, so both triangles beside it
            // are split.
            Delaunay delaunay = Triangulate(2, 2, P(0, 0, 1), P(2, 0, 2), P(0, 2, 3), P(2, 2, 4), P(1, 1, 5));
            // Removing the outer triangle leaves the four triangles that meet at the centre point.
            delaunay.RemoveOutterTriangle();
            Assert.Equal(5, delaunay.GetVertexes().Count);
            Assert.Equal(new List<string> { "0 0 1 | 0 2 3 | 1 1 5", "0 0 1 | 1 1 5 | 2 0 2", "0 2 3 | 1 1 5 | 2 2 4", "1 1 5 | 2 0 2 | 2 2 4" }, Mesh(delaunay));
        }

        [Fact(Timeout = 10000)]
        public async Task AddDelaunayPoints_EndsWhenThePointsShareOneCircle()
        {
            // All five points lie on the circle about (0.5,1.5) through (0,0).
            Delaunay delaunay = await Task.Run(() => Triangulate(2, 3, P(1, 3, 4), P(2, 2, 2), P(0, 0, 3), P(2, 1, 3), P(0, 3, 6)));
            Assert.Equal(5, delaunay.GetVertexes().Count);
        }

        [Fact]
        public void RemoveOutterTriangle_LeavesOnlyTheTrianglesOfThePoints()
        {
            Delaunay delaunay = Triangulate(10, 10, Quad);
            // Only the two triangles on the diagonal (0,0)-(9,7) remain.
            delaunay.RemoveOutterTriangle();
            Assert.Equal(new List<string> { "0 0 1 | 0 10 4 | 9 7 3", "0 0 1 | 10 0 2 | 9 7 3" }, Mesh(delaunay));
        }

        [Fact]
        public void UpdateIndex_NumbersTheVertexesInInsertionOrder()
        {
            Delaunay delaunay = Triangulate(10, 10, Quad);
            delaunay.RemoveOutterTriangle();
            delaunay.UpdateIndex();
            List<Delaunay.Vertex> vertexes = delaunay.GetVertexes();
            // Indexes follow the order the points were added, matching Quad element by element.
            Assert.Equal(new[] { 0, 1, 2, 3 }, vertexes.Select(v => v.Index));
            Assert.Equal(Quad.Select(p => p.ToString()), vertexes.Select(v => v.GetPoint().ToString()));
        }

        [Fact]
        public void GetTriangleByVertex_FindsTheHoldingTriangleOrNull()
        {
            Delaunay delaunay = Triangulate(10, 10, Quad);
            delaunay.RemoveOutterTriangle();
            // (7,2) falls in the lower triangle and (2,7) in the upper one, and (-5,5) lies
            // outside the mesh, so the lookup yields null.
            Assert.Equal("0 0 1 | 10 0 2 | 9 7 3", Corners(delaunay.GetTriangleByVertex(new Delaunay.Vertex(7, 2))));
            Assert.Equal("0 0 1 | 0 10 4 | 9 7 3", Corners(delaunay.GetTriangleByVertex(new Delaunay.Vertex(2, 7))));
            Assert.Null(delaunay.GetTriangleByVertex(new Delaunay.Vertex(-5, 5)));
        }

        #region Fracture
        /// <summary>
        /// The line starts and ends beyond the square. It crosses x=0 at y = 2 + 1/12 ≈ 2.0833 and
        /// x=10 at y = 2 + 11/12 ≈ 2.9167.
        /// </summary>
        static readonly double[,] Fault = { { -1, 2 }, { 11, 3 } };

        static Delaunay Square(double Z1, double Z2, double Z3, double Z4)
        {
            Delaunay delaunay = Triangulate(10, 10, P(0, 0, Z1), P(10, 0, Z2), P(10, 10, Z3), P(0, 10, Z4));
            delaunay.RemoveOutterTriangle();
            return delaunay;
        }

        [Fact]
        public void Fracture_CutsEachCrossedTriangleIntoFivePieces()
        {
            Delaunay delaunay = Square(1, 2, 3, 4);
            delaunay.Fracture(Fault);
            // Each crossing point appears twice with different Z, taken from the edge's two ends:
            // at x=0 the edge runs from Z1=1 to Z4=4, giving 1 and 4. The two triangles become 2×5
            // = 10.
            List<string> corners = delaunay.GetTriangles().SelectMany(t => t.Vertexes).Select(Xyz).ToList();
            Assert.Equal(10, delaunay.GetTriangles().Count);
            Assert.Contains("0 2.0833 4", corners);
            Assert.Contains("0 2.0833 1", corners);
            Assert.Contains("10 2.9167 3", corners);
            Assert.Contains("10 2.9167 2", corners);
        }

        [Fact]
        public void FractureA_CutsLikeFracture()
        {
            Delaunay delaunay = Square(1, 2, 3, 4);
            Delaunay expected = Square(1, 2, 3, 4);
            delaunay.FractureA(Fault);
            expected.Fracture(Fault);
            Assert.Equal(10, delaunay.GetTriangles().Count);
            Assert.Equal(Mesh(expected), Mesh(delaunay));

            // A fault that starts inside the first triangle tested is cut there and beyond.
            delaunay = Square(1, 2, 3, 4);
            expected = Square(1, 2, 3, 4);
            Delaunay.Vertex[] first = delaunay.GetTriangles()[0].Vertexes;
            // The fault starts at the first triangle's centroid, so the cut begins inside a
            // triangle rather than at an edge.
            double[,] fault = { { first.Average(v => v.X), first.Average(v => v.Y) }, { 11, 3 } };
            delaunay.FractureA(fault);
            expected.Fracture(fault);
            Assert.True(delaunay.GetTriangles().Count > 2);
            Assert.Equal(Mesh(expected), Mesh(delaunay));
        }

        [Fact]
        public void Fracture_LeavesAFlatMeshUncut()
        {
            // With every corner at the same height, the mesh is expected to come out of Fracture
            // unchanged.
            Delaunay delaunay = Square(2, 2, 2, 2);
            List<string> before = Mesh(delaunay);
            delaunay.Fracture(Fault);
            Assert.Equal(before, Mesh(delaunay));
        }

        [Fact]
        public void FractureA_CutsAlongEverySegmentOfThePolyline()
        {
            // The second segment runs from (9,5) with slope 1/12, giving y = 5.0833 at x=10 and y
            // = 5.9167 at x=20. Both crossings lie on that segment, so those corners show it was
            // cut too.
            double[,] fault = { { -1, 3 }, { 9, 5 }, { 21, 6 } };
            Delaunay delaunay = Triangulate(20, 10, P(0, 0, 1), P(10, 0, 2), P(20, 0, 3), P(0, 10, 4), P(10, 10, 5), P(20, 10, 6));
            delaunay.RemoveOutterTriangle();
            Assert.Equal(4, delaunay.GetTriangles().Count);
            delaunay.FractureA(fault);
            List<string> corners = delaunay.GetTriangles().SelectMany(t => t.Vertexes)
                .Select(v => string.Format(CultureInfo.InvariantCulture, "{0:0.####} {1:0.####}", v.X, v.Y)).ToList();
            Assert.Contains("10 5.0833", corners);
            Assert.Contains("20 5.9167", corners);
        }
        #endregion

        [Fact]
        public void GetArcCenter_SolvesTheCircumcentreAndRejectsCollinearPoints()
        {
            // For the right triangle (0,0),(0,2),(2,0) the circumcentre is the hypotenuse midpoint
            // (1,1). Collinear points have no circumcentre and must throw.
            Delaunay.PointD center = Delaunay.Triangle.GetArcCenter(P(0, 0, 0), P(0, 2, 0), P(2, 0, 0));
            Assert.Equal(1, center.X, 9);
            Assert.Equal(1, center.Y, 9);
            Assert.ThrowsAny<Exception>(() => Delaunay.Triangle.GetArcCenter(P(0, 0, 0), P(1, 1, 0), P(2, 2, 0)));
        }

        [Fact]
        public void SegmentXSegment_TellsCrossingTouchingParallelAndCollinear()
        {
            Delaunay.PointD x = new Delaunay.PointD();
            // The results are 1 with the meeting point for a proper crossing, -1 when the segments
            // only share an endpoint or are parallel, and 0 for collinear segments that do not
            // meet.
            Assert.Equal(1, Delaunay.Triangle.SegmentXSegment(P(0, 0, 0), P(2, 2, 0), P(0, 2, 0), P(2, 0, 0), ref x));
            Assert.Equal(1, x.X, 9);
            Assert.Equal(1, x.Y, 9);
            Assert.Equal(-1, Delaunay.Triangle.SegmentXSegment(P(0, 0, 0), P(1, 1, 0), P(1, 1, 0), P(2, 0, 0), ref x));
            Assert.Equal(-1, Delaunay.Triangle.SegmentXSegment(P(0, 0, 0), P(2, 0, 0), P(0, 1, 0), P(2, 1, 0), ref x));
            Assert.Equal(0, Delaunay.Triangle.SegmentXSegment(P(0, 0, 0), P(2, 0, 0), P(3, 0, 0), P(5, 0, 0), ref x));
        }

        [Fact]
        public void RayXSegment_TellsAheadFromBehind()
        {
            // The ray starts at (0,0) and heads along +X. It meets the segment at x=2 (1), while a
            // segment at x=-2 lies behind it (-1).
            Assert.Equal(1, Delaunay.Triangle.RayXSegment(P(0, 0, 0), P(1, 0, 0), P(2, -1, 0), P(2, 1, 0)));
            Assert.Equal(-1, Delaunay.Triangle.RayXSegment(P(0, 0, 0), P(1, 0, 0), P(-2, -1, 0), P(-2, 1, 0)));
            // A steep ray whose X differs only by rounding is read along Y.
            Assert.Equal(1, Delaunay.Triangle.RayXSegment(P(1.0000000000000036, -4.708203932499369, 0), P(1, 6, 0), P(25.79255536950676, -7.062305898749054, 0), P(0, 0, 0)));
            // A ray through the segment's end meets it despite rounding.
            Assert.Equal(1, Delaunay.Triangle.RayXSegment(P(5.0 / 3, 4.0 / 3, 0), P(0, 3, 0), P(2, 2, 0), P(1, 2, 0)));
        }
    }
}
