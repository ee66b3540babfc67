/*
 * Triangulates the points in a file of "x y z" rows and prints the resulting mesh. An optional
 * second file of "x y" rows gives a fault polyline to cut the mesh along. The triangulation's
 * frame is the points' bounding box in X and Y. The calls run in a fixed order: add the points,
 * remove the outer triangle, cut along the fault, renumber. Vertices are printed with full
 * precision, and triangle corners are rounded.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using TALDANEX.Math.Graph3D;

namespace Example
{
    /// <summary>
    /// Triangulates the points of a file, one "x y z" a line, and cuts the mesh along an optional
    /// fault polyline, one "x y" a line; then prints the vertices and the triangles.
    /// </summary>
    class Program
    {
        /// <summary>
        /// Splits on any whitespace, because a null separator array means whitespace, and skips
        /// blank lines. Rows keep whatever token count the line had, and a non-numeric token makes
        /// double.Parse throw.
        /// </summary>
        static List<double[]> ReadRows(string FileName)
        {
            List<double[]> rows = new List<double[]>();
            foreach (string line in File.ReadAllLines(FileName))
            {
                string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length == 0)
                    continue;
                double[] row = new double[parts.Length];
                for (int i = 0; i < parts.Length; i++)
                    row[i] = double.Parse(parts[i], CultureInfo.InvariantCulture);
                rows.Add(row);
            }
            return rows;
        }

        static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: Example POINTS [FAULT]");
                return 1;
            }
            List<double[]> rows = ReadRows(args[0]);
            Delaunay.PointD[] points = new Delaunay.PointD[rows.Count];
            // The bounds start at the opposite extremes so that the first point sets them. With an
            // empty points file they stay at MaxValue/MinValue.
            double XLow = double.MaxValue, YLow = double.MaxValue;
            double XHigh = double.MinValue, YHigh = double.MinValue;
            for (int i = 0; i < rows.Count; i++)
            {
                // Only the first three columns are used, so a row with fewer than three values
                // throws here.
                points[i] = new Delaunay.PointD(rows[i][0], rows[i][1], rows[i][2]);
                XLow = System.Math.Min(XLow, points[i].X);
                YLow = System.Math.Min(YLow, points[i].Y);
                XHigh = System.Math.Max(XHigh, points[i].X);
                YHigh = System.Math.Max(YHigh, points[i].Y);
            }

            Delaunay delaunay = new Delaunay(XLow, YLow, XHigh, YHigh);
            delaunay.AddDelaunayPoints(points);
            delaunay.RemoveOutterTriangle();
            if (args.Length > 1)
            {
                List<double[]> faultRows = ReadRows(args[1]);
                // The fault becomes an n×2 array of X,Y pairs, and any further columns in its rows
                // are dropped.
                double[,] fault = new double[faultRows.Count, 2];
                for (int i = 0; i < faultRows.Count; i++)
                {
                    fault[i, 0] = faultRows[i][0];
                    fault[i, 1] = faultRows[i][1];
                }
                delaunay.Fracture(fault);
            }
            // Renumbering comes after the cut, so the indexes printed below belong to the mesh as
            // it stands.
            delaunay.UpdateIndex();

            List<Delaunay.Vertex> vertexes = delaunay.GetVertexes();
            Console.WriteLine("vertexes: {0}", vertexes.Count);
            foreach (Delaunay.Vertex v in vertexes)
                Console.WriteLine(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", v.Index, v.X, v.Y, v.Z));

            List<Delaunay.Triangle> triangles = delaunay.GetTriangles();
            Console.WriteLine("triangles: {0}", triangles.Count);
            foreach (Delaunay.Triangle t in triangles)
            {
                List<string> corners = new List<string>();
                foreach (Delaunay.Vertex v in t.Vertexes)
                    corners.Add(string.Format(CultureInfo.InvariantCulture, "{0:0.####} {1:0.####} {2:0.####}", v.X, v.Y, v.Z));
                Console.WriteLine(string.Join(", ", corners));
            }
            return 0;
        }
    }
}
