/*
 * Builds a Delaunay triangulation of points by their X and Y, carries Z along, and can then cut
 * triangles along a polyline into pieces at two heights. The constructor sets up sentinel roots
 * and a large enclosing triangle around the given box. AddDelaunayPoints inserts each point by
 * walking to the triangle that holds it, splitting that triangle, and flipping queued edges that
 * fail the empty-circle test until the queue is empty. Each edge knows its two vertices and up to
 * two adjacent triangles, and each vertex lists every edge built on it. Vertices, edges and
 * triangles also sit in circular doubly linked chains behind sentinel roots, which GetTriangles
 * and GetVertexes walk oldest first.
 */
using System;
using System.Collections.Generic;
using Microsoft.DirectX;

namespace TALDANEX.Math.Graph3D
{
    /// <summary>
    /// 采用delaunay方法对平面点集进行3D三角剖分
    /// </summary>
    public class Delaunay
    {
        /// <summary>
        /// 点坐标
        /// </summary>
        public struct PointD
        {
            /// <summary>
            /// Only X and Y take part in the geometry here; Z is carried along, copied, or averaged
            /// into new points.
            /// </summary>
            public double X;
            public double Y;
            public double Z;
            public PointD(double x, double y,double z)
            {
                X = x;
                Y = y;
                Z = z;
            }
            public override string ToString()
            {
                return string.Format("{0}, {1}, {2}", X, Y, Z);
            }
        }

        #region Vertex
        /// <summary>
        /// 三角形剖分点
        /// </summary>
        public class Vertex
        {
            /// <summary>
            /// Head and Tail link this vertex into the circular chain behind m_VertexRoot. They
            /// stay null for a vertex that was never added, such as the enclosing corners or the
            /// vertices made by cuts, and RemoveVertexFromChain checks them before unlinking.
            /// </summary>
            public Vertex Head;
            public Vertex Tail;
            /// <summary>
            /// 相关的边联接链表的表头
            /// </summary>
            public List<Edge> RelatedEdges
            {
                // Only the Edge constructor adds to this list, and no method here removes entries,
                // so it holds every edge ever built on the vertex. That includes edges of
                // triangles that were later flipped, split or removed.
                get { return m_RelatedEdges; }
            }
            /// <summary>
            /// 所在点的坐标
            /// </summary>
            private PointD m_Pnt = new PointD(0,0,0);
            /// <summary>
            /// 相关的边联接链表的表头
            /// </summary>
            private List<Edge> m_RelatedEdges = new List<Edge>();
            /// <summary>
            /// Stays -1 until UpdateIndex numbers the chained vertices. Vertices outside the chain
            /// keep whatever value they had.
            /// </summary>
            public int Index = -1;
            /// <summary>
            /// 构造点
            /// </summary>
            public Vertex()
            {
                m_Pnt = new PointD(0, 0,0);
            }
            /// <summary>
            /// 复制构造
            /// </summary>
            /// <param name="v"></param>
            public Vertex(Vertex v)
            {
                // Copies only the point, which is a struct and so is copied by value. Links,
                // related edges and Index start fresh.
                m_Pnt = v.m_Pnt;
            }
            /// <summary>
            /// 构造点
            /// </summary>
            /// <param name="pnt"></param>
            public Vertex(PointD pnt)
            {
                m_Pnt = pnt;
            }
            /// <summary>
            /// 构造点
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            public Vertex(double x, double y)
            {
                // Z stays 0 from the field initializer, so two-argument vertices lie at height 0.
                // These include the box corners, the enclosing corners and the cut ends.
                m_Pnt.X = x;
                m_Pnt.Y = y;
            }
            /// <summary>
            /// 构造点
            /// </summary>
            /// <param name="x"></param>
            /// <param name="y"></param>
            public Vertex(double x, double y,double z)
            {
                m_Pnt.X = x;
                m_Pnt.Y = y;
                m_Pnt.Z = z;
            }

            public double X
            {
                get { return m_Pnt.X; }
                set { m_Pnt.X = value; }
            }

            public double Y
            {
                get { return m_Pnt.Y; }
                set { m_Pnt.Y = value; }
            }

            public double Z
            {
                get { return m_Pnt.Z; }
                set { m_Pnt.Z = value; }
            }

            /// <summary>
            /// 取出点待位置坐标
            /// </summary>
            /// <returns></returns>
            public PointD GetPoint()
            {
                // Returns a copy because PointD is a struct; changing the result leaves the vertex
                // as it was.
                return m_Pnt;
            }

            public override int GetHashCode()
            {
                // Equality and hashing stay by reference, which fits the == comparisons used
                // throughout to match vertices.
                return base.GetHashCode();
            }

            /// <summary>
            /// Same copy as GetPoint. The geometry helpers below take these PointD values.
            /// </summary>
            public PointD GetVector3()
            {
                return m_Pnt;
            }

            /// <summary>
            /// 点表间距离，不考虑Z轴
            /// </summary>
            /// <param name="V1"></param>
            /// <param name="V2"></param>
            /// <returns></returns>
            public static double Length(Vertex V1, Vertex V2)
            {
                // Z is ignored. For example, (0,0,5) and (3,4,9) are 5 apart.
                return System.Math.Sqrt((V1.X - V2.X) * (V1.X - V2.X) + (V1.Y - V2.Y) * (V1.Y - V2.Y));
            }

            public override string ToString()
            {
                // Prints only X and Y.
                return string.Format("{0}, {1}", X, Y);
            }
        }
        #endregion

        #region Triangle
        /// <summary>
        /// 剖分后的三角形--即Delaunay三角形
        /// </summary>
        public class Triangle
        {
            #region 常数
            /// <summary>
            /// 近似于0的一个非负数
            /// </summary>
            private const double REAL_EPSILON = 1.192093e-07F;
            #endregion

            #region 字段
            /// <summary>
            /// 外接圆圆心
            /// </summary>
            private Vertex m_CircumCircle;
            /// <summary>
            /// 外接圆之半径
            /// </summary>
            private double m_Radius;
            /// <summary>
            /// 三个边
            /// </summary>
            private Edge[] m_Edges = new Edge[3];
            /// <summary>
            /// 三个点
            /// </summary>
            private Vertex[] m_Vertex = new Vertex[3];
            /// <summary>
            /// Set to the Delaunay walk counter when the locate walk visits this triangle.
            /// Comparing it with that counter stops one walk from entering the same triangle twice.
            /// </summary>
            private int m_LocateTag = 0;
            /// <summary>
            /// Links in the triangle chain. RemoveTriangleFromChain sets both to null, which marks
            /// a triangle as out of the chain.
            /// </summary>
            private Triangle m_Head;
            private Triangle m_Tail;
            /// <summary>
            /// Holds the centroid that CalcOrigin finds, not the circumcenter. It lies strictly
            /// inside the triangle, which is why the locate ray starts here.
            /// </summary>
            private PointD m_Origin = new PointD();
            /// <summary>
            /// Bounding box filled by CalcRange. IsPointInTriangle uses it to reject far points
            /// before doing any cross products.
            /// </summary>
            private double m_XLow = 0;
            private double m_YLow = 0;
            private double m_XHigh = 0;
            private double m_YHigh = 0;

            internal int LocateTag
            {
                get { return m_LocateTag; }
                set { m_LocateTag = value; }
            }
            #endregion
            #region 私有方法
            /// <summary>
            /// 计算包络矩形
            /// </summary>
            private void CalcRange()
            {
                // Needs all three vertices set. For example, (0,0), (4,1) and (2,3) give X from 0
                // to 4 and Y from 0 to 3.
                m_XLow = m_Vertex[0].X;
                m_YLow = m_Vertex[0].Y;
                m_XHigh = m_XLow;
                m_YHigh = m_YLow;
                for (int i = 1; i < 3; i++)
                {
                    m_XLow = m_Vertex[i].X < m_XLow ? m_Vertex[i].X : m_XLow;
                    m_YLow = m_Vertex[i].Y < m_YLow ? m_Vertex[i].Y : m_YLow;
                    m_XHigh = m_Vertex[i].X > m_XHigh ? m_Vertex[i].X : m_XHigh;
                    m_YHigh = m_Vertex[i].Y > m_YHigh ? m_Vertex[i].Y : m_YHigh;
                }
            }

            #region Origin
            /// <summary>
            /// 外心
            /// </summary>
            public PointD Origin
            {
                // The setter moves the start of the locate ray for this triangle; nothing
                // recomputes it afterwards.
                get
                {
                    return m_Origin;
                }
                set
                {
                    m_Origin = value;
                }
            }
            #endregion

            #region 链表头
            /// <summary>
            /// Head leads to the triangle added before this one and Tail to the one added after it.
            /// At the root, Head is the newest triangle and Tail the oldest.
            /// </summary>
            public Triangle Head
            {
                get
                {
                    return m_Head;
                }
                set
                {
                    m_Head = value;
                }
            }
            #endregion
            #region 链表尾
            public Triangle Tail
            {
                get
                {
                    return m_Tail;
                }
                set
                {
                    m_Tail = value;
                }
            }
            #endregion

            /// <summary>
            /// 两点的中心点
            /// </summary>
            /// <param name="v1"></param>
            /// <param name="v2"></param>
            /// <returns></returns>
            private PointD GetCentralPoint(PointD v1, PointD v2)
            {
                // Averages Z as well as X and Y.
                return new PointD((v1.X + v2.X) / 2, (v1.Y + v2.Y) / 2,(v1.Z+v2.Z)/2);
            }

            /// <summary>
            /// 求外心
            /// </summary>
            private void CalcOrigin()
            {
                //圆心必定在边的垂线上
                PointD v = new PointD();//交点		

                // Each segment runs from a vertex to the midpoint of the opposite side. Medians
                // meet at the centroid, strictly inside the triangle, so this point can start the
                // location ray. A degenerate triangle gives no strict crossing and throws, which
                // only the constructor that takes vertices catches.
                int iRet = SegmentXSegment(m_Vertex[0].GetVector3(), GetCentralPoint(m_Vertex[1].GetVector3(), m_Vertex[2].GetVector3()),
                    m_Vertex[1].GetVector3(), GetCentralPoint(m_Vertex[2].GetVector3(), m_Vertex[0].GetVector3()), ref v);

                // Example: for (0,0), (6,0), (0,6), the median from (0,0) to (3,3) meets the one
                // from (6,0) to (0,3) at r = 2/3, giving (2,2). The result takes vertex 0's Z.
                if (iRet == 1)
                    m_Origin = v;
                else
                    throw new Exception("Can not Calc the orgin of the three Point.");
            }
            /// <summary>
            /// 计算外接圆：圆心固定在三角形的外心，半径是三角形任一顶点到外心的距离。
            /// </summary>
            private void CalcCircumCircle()
            {
                //外接圆固定在三角形的外心
                this.m_CircumCircle = new Vertex(GetArcCenter(m_Vertex[0].GetVector3(), m_Vertex[1].GetVector3(), m_Vertex[2].GetVector3()));
                //外接圆固定的半径
                this.m_Radius = Vertex.Length(m_CircumCircle, m_Vertex[0]);
            }
            /// <summary>
            /// 已知三角形的边，求三个顶点
            /// </summary>
            private void CalcVertexesByEdges()
            {
                // Vertex 0 and vertex 1 come from edge 0, and the third is whichever end of edge 1
                // is not already one of them. For edges AB, BC, CA this gives A, B, then C. Edge 2
                // is never read, so edges 0 and 1 must share exactly one vertex object.
                m_Vertex[0] = m_Edges[0].Vertexes[0];
                m_Vertex[1] = m_Edges[0].Vertexes[1];
                // Clearing slot 2 first makes IsContainVertex compare only against the two ends of
                // edge 0.
                m_Vertex[2] = null;

                if (!IsContainVertex(m_Edges[1].Vertexes[0]))
                    m_Vertex[2] = m_Edges[1].Vertexes[0];
                else
                    m_Vertex[2] = m_Edges[1].Vertexes[1];
            }

            /// <summary>
            /// 已知三角形的顶点坐标列表，求三条边的坐标
            /// </summary>
            private void CalcEdgesByVertexes()
            {
                // Each Edge built here is new and registers itself on its two vertices. A triangle
                // made from vertices therefore shares no edge object with any other triangle, and
                // has no neighbour reachable through its edges.
                m_Edges[0] = new Edge(m_Vertex[0], m_Vertex[1]);
                m_Edges[1] = new Edge(m_Vertex[1], m_Vertex[2]);
                m_Edges[2] = new Edge(m_Vertex[2], m_Vertex[0]);
            }

            /// <summary>
            /// 判断点位于线段所在直线的哪一侧
            /// </summary>
            /// <param name="APoint"></param>
            /// <param name="StartPoint"></param>
            /// <param name="EndPoint"></param>
            internal int PointOnSegment(PointD APoint, PointD StartPoint, PointD EndPoint)
            {
                // The sign is that of the cross product of Start→End and Start→Point: 1 if the
                // point is left of the line, -1 if right, 0 within tolerance. Start (0,0), End
                // (1,0) gives 1 for (0,1) and -1 for (0,-1). The tolerance applies to the product,
                // which is the edge length times the distance, so a longer edge allows a smaller
                // distance.
                double Tolerance = 1E-10;
                double Cross = (EndPoint.X - StartPoint.X) * (APoint.Y - StartPoint.Y) -
                               (APoint.X - StartPoint.X) * (EndPoint.Y - StartPoint.Y);
                int iResult;
                if (Cross < -Tolerance)
                    iResult = -1;
                else if (Cross > Tolerance)
                    iResult = 1;
                else
                    iResult = 0;
                return iResult;
            }
            #endregion
            #region 获取信息
            public Vertex CircumCircleOrigin
            {
                get
                {
                    return m_CircumCircle;
                }
            }

            public double Radius
            {
                get
                {
                    return m_Radius;
                }
            }

            public void UpdateTriangleOfEdges()
            {
                // A triangle already in a slot is skipped, so calling this again is harmless;
                // AddTriangleToChain repeats it after the constructors' callers have done it.
                // Finding both slots held by other triangles means the edge already has two sides,
                // and it throws.
                for (int i = 0; i < 3; i++)
                {
                    if (m_Edges[i].Triangles[0] == this || m_Edges[i].Triangles[1] == this)
                    {
                        continue;
                    }
                    else if (m_Edges[i].Triangles[0] == null)
                        m_Edges[i].Triangles[0] = this;
                    else if (m_Edges[i].Triangles[1] == null)
                        m_Edges[i].Triangles[1] = this;
                    else
                        throw new Exception("Error");
                }
            }

            public void RemoveTriangleOfEdges()
            {
                // Only the slot holding this triangle is cleared, so the triangle on the other
                // side stays registered.
                for (int i = 0; i < 3; i++)
                {
                    if (m_Edges[i].Triangles[0] == this)
                        m_Edges[i].Triangles[0] = null;
                    else if (m_Edges[i].Triangles[1] == this)
                        m_Edges[i].Triangles[1] = null;
                }
            }

            #region 构造函数
            public Triangle(Edge[] Edges)
            {
                // Must have exactly three non-null edges. Vertices are taken from the edges first
                // because the circle, origin and box steps all read m_Vertex. Nothing is caught,
                // so a set of edges that is flat in X and Y throws to the caller.
                if (Edges.Length != 3)
                    throw new Exception("The constructor of Triange's Edges,must have 3 Edge");

                for (int i = 0; i < Edges.Length; i++)
                {
                    if (Edges[i] == null)
                    {
                        throw new Exception("Invalidate argument of Triangle's Edges");
                    }
                }

                for (int i = 0; i < Edges.Length; i++)
                {
                    if (Edges[i] != null)
                    {
                        m_Edges[i] = Edges[i];
                    }
                }
                CalcVertexesByEdges();
                CalcCircumCircle();
                CalcOrigin();
                CalcRange();
            }

            /// <summary>
            /// Same order as the array form. An exception from GetArcCenter or CalcOrigin reaches
            /// the caller: CheckEdge catches it and skips that triangle, while SpliteTriangle lets
            /// it through.
            /// </summary>
            public Triangle(Edge Edge1, Edge Edge2, Edge Edge3)
            {
                if (Edge1 == null || Edge2 == null || Edge3 == null)
                    throw new Exception("Invalidate argument of Triangle's Edges");

                m_Edges[0] = Edge1;
                m_Edges[1] = Edge2;
                m_Edges[2] = Edge3;

                CalcVertexesByEdges();
                CalcCircumCircle();
                CalcOrigin();
                CalcRange(); 
            }


            /// <summary>
            /// CalcRange runs before the try, so even a flat triangle gets a valid box and can be
            /// tested by IsPointInTriangle.
            /// </summary>
            public Triangle(Vertex Vertex1, Vertex Vertex2, Vertex Vertex3)
            {
                m_Vertex[0] = Vertex1;
                m_Vertex[1] = Vertex2;
                m_Vertex[2] = Vertex3;
                CalcEdgesByVertexes();
                CalcRange();
                // An upright fault-wall piece has two corners at one X/Y. It is still made, and
                // its circumcircle and origin stay unset.
                try
                {
                    CalcCircumCircle();
                    CalcOrigin();
                }
                catch { }
            }
            #endregion
            #region 属性
            /// <summary>
            /// Returns the internal array. Writing into it changes the corners without recomputing
            /// the circle, origin or box.
            /// </summary>
            public Vertex[] Vertexes
            {
                get
                {
                    return m_Vertex;
                }
            }
            /// <summary>
            /// 三角形相关的边
            /// </summary>
            public Edge[] Edges
            {
                // Internal array as well. The edge at index i runs from vertex i to vertex i+1 for
                // vertex-built triangles.
                get
                {
                    return m_Edges;
                }
            }
            #endregion

            /// <summary>
            /// 指定点是不是在外承圆之内
            /// </summary>
            /// <param name="Point"></param>
            /// <returns></returns>
            public bool IsPointInCircumCircle(Vertex Point)
            {
                // The test is strict and in 2D, against the radius taken to vertex 0. For (0,0),
                // (2,0), (0,2), the center is (1,1) and the radius is √2: (1,2) at distance 1 is
                // inside, while a point at distance exactly √2 is not.
                return Vertex.Length(Point, m_CircumCircle) < m_Radius;
            }

            /// <summary>
            /// 判断顶点是否在三角形内
            /// </summary>
            /// <param name="Point"></param>
            /// <returns></returns>
            public bool IsPointInTriangle(Vertex Point)
            {
                int iFlag = 0;
                int iOnEdge = 0;
                Delaunay.PointD APoint = Point.GetVector3();

                // The bounds are inclusive, so a point on the box's edge goes on to the side
                // tests.
                if (APoint.X > m_XHigh || APoint.X < m_XLow || APoint.Y > m_YHigh || APoint.Y < m_YLow)
                    return false;

                for (int i = 0; i < 3; i++)
                {
                    Delaunay.PointD StartPoint = m_Vertex[i].GetVector3();
                    Delaunay.PointD EndPoint = m_Vertex[(i + 1) % 3].GetVector3();

                    // The point is inside when the side tests that give a sign agree. A point
                    // within tolerance of just one edge gets 0 for it and lies on that edge, so it
                    // is inside; one that gets 0 for two edges is a corner and is not.
                    int iSide = PointOnSegment(APoint, StartPoint, EndPoint);
                    if (iSide == 0)
                        iOnEdge++;
                    else if (iFlag == 0)
                        iFlag = iSide;
                    else if (iSide != iFlag)
                        return false;
                }
                // For the triangle (0,0), (4,0), (0,4): (2,0) gets 0, 1, 1 and is inside; the
                // corner (0,0) gets 0, 1, 0 and is rejected; (5,5) is already rejected by the box.
                // Either winding works because only agreement between the signs matters.
                return iOnEdge < 2;
            }
            /// <summary>
            /// 判断点是否在三角形中
            /// </summary>
            /// <param name="Vert"></param>
            /// <returns></returns>
            public bool IsContainVertex(Vertex Vert)
            {
                // Matches by reference, so a different Vertex with equal coordinates is not
                // contained.
                for (int i = 0; i < m_Vertex.Length; i++)
                {
                    if (Vert == m_Vertex[i])
                        return true;
                }
                return false;
            }

            public int IndexOfVertex(Vertex Vert)
            {
                // Same reference match; -1 means not a corner of this triangle.
                for (int i = 0; i < m_Vertex.Length; i++)
                {
                    if (m_Vertex[i] == Vert)
                        return i;
                }
                return -1;
            }


            /// <summary>
            /// 标志对象的每条边的位置标志
            /// </summary>
            /// <param name="Tag"></param>
            internal void UpdateEdgeTag(int Tag)
            {
                // Sets the walk tag on all three edges at once.
                for (int i = 0; i < 3; i++)
                {
                    m_Edges[i].LocateTag = Tag;
                }
            }

            /// <summary>
            /// 指定点到三角形外心的射线。判断是否穿过指定边
            /// </summary>
            /// <param name="Edge"></param>
            /// <param name="Point"></param>
            /// <returns></returns>
            public bool IsRayFromOriginIntersecEdge(int EdgeIndex, PointD RayPoint)
            {
                if (EdgeIndex >= 3 || EdgeIndex < 0)
                    new Exception("Invalide Edgeindex");
                // The ray starts at the centroid and passes through RayPoint. Only a return of 1
                // counts, meaning the edge is crossed ahead of the centroid; crossings behind it
                // and parallel or collinear edges give false.
                return RayXSegment(m_Origin, RayPoint, m_Edges[EdgeIndex].Vertexes[0].GetVector3(), m_Edges[EdgeIndex].Vertexes[1].GetVector3()) == 1;
            }
            #endregion

            #region 几何计算
            /// <summary>
            /// 已知三点的坐标，求外接圆的圆心坐标
            /// </summary>
            /// <param name="StartPoint"></param>
            /// <param name="SecondPoint"></param>
            /// <param name="EndPoint"></param>
            /// <returns></returns>
            public static PointD GetArcCenter(PointD StartPoint, PointD SecondPoint, PointD EndPoint)
            {
                double x1 = StartPoint.X;
                double y1 = StartPoint.Y;
                double x2 = EndPoint.X;
                double y2 = EndPoint.Y;
                double x3 = SecondPoint.X;
                double y3 = SecondPoint.Y;

                // The bisector of Start and Second is the line m1·x + n1·y = c1. The bisector of
                // End and Second is m2·x + n2·y = c2. The center solves both by Cramer's rule,
                // with Second as the shared point.
                double m1 = x1 - x3;
                double n1 = y1 - y3;
                double c1 = (x1 * x1 - x3 * x3 + y1 * y1 - y3 * y3) / 2;

                double m2 = x2 - x3;
                double n2 = y2 - y3;
                double c2 = (x2 * x2 - x3 * x3 + y2 * y2 - y3 * y3) / 2;

                // A zero determinant means the two bisectors are parallel, so the three points are
                // collinear in X and Y and have no circle.
                double det = m1 * n2 - m2 * n1;
                if (det == 0)
                {
                    throw new Exception("Can not Calc the orgin of the three Point.");
                }
                // Example: Start (0,0), Second (2,0), End (0,2) give m1=-2, n1=0, c1=-2, m2=-2,
                // n2=2, c2=0 and det=-4, so the center is (1,1). Z is the mean of Start and End;
                // Second's Z is ignored.
                PointD result = new PointD()
                {
                    X = (c1 * n2 - c2 * n1) / det,
                    Y = (m1 * c2 - m2 * c1) / det,
                    Z = (StartPoint.Z+EndPoint.Z)/2
                };
                return result;
            }
            #endregion

            #region 判断点线关系
            /// <summary>
            /// 判断点线关系－－点到线段有一定距离
            /// </summary>
            /// <param name="LS"></param>
            /// <param name="LE"></param>
            /// <param name="SS"></param>
            /// <param name="SE"></param>
            /// <returns>-1不相交，0重叠，1相交</returns>
            public static int RayXSegment(PointD LS, PointD LE, PointD SS, PointD SE)
            {
                double r, t, x, y;
                // LS is the ray's start and LE any point along it; SS and SE bound the segment. A
                // zero determinant means the ray and the segment are parallel.
                double det = (LE.X - LS.X) * (SS.Y - SE.Y) - (SS.X - SE.X) * (LE.Y - LS.Y);
                int iRet;
                if (det == 0)
                {
                    // t is the cross product of the segment with SS→LS. It is 0 when the ray lies
                    // on the segment's line, giving 0; otherwise the lines are parallel and apart,
                    // giving -1.
                    t = (SE.X - SS.X) * (LS.Y - SS.Y) - (SE.Y - SS.Y) * (LS.X - SS.X);
                    if (t == 0)
                        iRet = 0;
                    else
                        iRet = -1;
                    return iRet;
                }
                else
                {
                    // R is the position of the crossing along SS..SE. Only values from 0 to 1
                    // inclusive, give or take 1e-10 of rounding, lie on the segment, so a ray
                    // through a corner meets both edges there.
                    r = ((LE.X - LS.X) * (SS.Y - LS.Y) - (SS.X - LS.X) * (LE.Y - LS.Y)) / det;
                    if (r >= -1E-10 && r <= 1 + 1E-10)
                    {
                        // Example: LS (0,0) and LE (1,1) against (2,0)-(0,2) give det=-4, r=0.5
                        // and a crossing at (1,1), which is ahead, so 1. With LE (-1,-1), det=4
                        // and r=0.5, but the crossing is behind, so -1.
                        x = SS.X + (SE.X - SS.X) * r;
                        y = SS.Y + (SE.Y - SS.Y) * r;

                        // Matching signs of the ray direction and of the offset to the crossing
                        // mean the crossing is ahead of LS, which returns 1. Opposite signs mean
                        // it is behind, which returns -1. X decides only when the ray runs at
                        // least as much along X as along Y, so rounding in a steep ray's X does not.
                        int iRaySign = System.Math.Sign(LE.X - LS.X);
                        int iCrossSign = System.Math.Sign(x - LS.X);
                        if (iRaySign != 0 && iCrossSign != 0 && System.Math.Abs(LE.X - LS.X) >= System.Math.Abs(LE.Y - LS.Y))
                        {
                            return System.Math.Sign(iCrossSign * iRaySign);
                        }
                        else
                        {
                            //方向一致
                            iRaySign = System.Math.Sign(LE.Y - LS.Y);
                            iCrossSign = System.Math.Sign(y - LS.Y);
                            if (iRaySign != 0 && iCrossSign != 0)
                            {
                                //判断是不是在射线的延长线上
                                return System.Math.Sign(iCrossSign * iRaySign);
                            }
                            // Reached when the crossing has no offset from LS along the deciding
                            // axes, as when the ray starts on the edge itself.
                            return 0;
                        }
                    }
                    else
                        return -1;
                }
            }
            /// <summary>
            /// 判断相交线段相交
            /// </summary>
            /// <param name="S1"></param>
            /// <param name="E1"></param>
            /// <param name="S2"></param>
            /// <param name="E2"></param>
            /// <returns></returns>
            /// <remarks>
            /// 联机搜索:线段相交求交点算法
            /// </remarks>
            public static int SegmentXSegment(PointD S1, PointD E1, PointD S2, PointD E2, ref PointD X)
            {
                double r, s, t;
                // r is the position along S1→E1 and s the position along S2→E2. A zero determinant
                // gives 0 for collinear segments and -1 for parallel ones, and in both cases X is
                // left untouched.
                double det = (E1.X - S1.X) * (S2.Y - E2.Y) - (S2.X - E2.X) * (E1.Y - S1.Y);
                int iResult;
                if (det == 0)
                {
                    t = (E2.X - S2.X) * (S1.Y - S2.Y) - (E2.Y - S2.Y) * (S1.X - S2.X);
                    if (t == 0)
                        iResult = 0;
                    else
                        iResult = -1;
                    return iResult;
                }
                else
                {
                    r = ((S2.X - S1.X) * (S2.Y - E2.Y) - (S2.X - E2.X) * (S2.Y - S1.Y)) / det;
                    s = ((E1.X - S1.X) * (S2.Y - S1.Y) - (S2.X - S1.X) * (E1.Y - S1.Y)) / det;
                    // The bounds are strict, so segments that only touch at an end, or form a T,
                    // return -1. For example, (0,0)-(2,2) and (0,2)-(2,0) give det=8 and r=s=0.5.
                    if (r > 0 && r < 1 && s > 0 && s < 1)
                    {
                        // The crossing takes the Z of S1 and not an interpolated height. Callers
                        // pass a triangle's edge as S1 in the cut code and a vertex in CalcOrigin.
                        X.X = S1.X + (E1.X - S1.X) * r;
                        X.Y = S1.Y + (E1.Y - S1.Y) * r;
                        X.Z = S1.Z;
                        iResult = 1;
                    }
                    else
                        iResult = -1;
                    return iResult;
                }
            }
            #endregion
        }
        #endregion

        #region Edge
        /// <summary>
        /// 三角形剖分边
        /// </summary>
        public class Edge
        {
            #region 字段
            /// <summary>
            /// 边的端点
            /// </summary>
            private Vertex[] m_Vertexes = new Vertex[2];
            /// <summary>
            /// Links in the edge chain behind m_EdgeRoot; RemoveEdgeFromChain sets them to null.
            /// </summary>
            public Edge Head;
            public Edge Tail;
            /// <summary>
            /// 边所相关的三角形
            /// </summary>
            private Triangle[] m_Triangles = new Triangle[2];
            /// <summary>
            /// Compared with the Delaunay walk counter, so each edge is tested at most once per
            /// locate walk.
            /// </summary>
            public int LocateTag = 0;
            #endregion

            #region 构造函数
            /// <summary>
            /// 构造边对象
            /// </summary>
            /// <param name="pV0">点对象</param>
            /// <param name="pV1">点对象</param>
            public Edge(Vertex pV0, Vertex pV1)
            {
                // Registers the edge on both vertices, so every edge ever made stays listed there,
                // including the spare root edge and edges of later-removed triangles.
                m_Vertexes[0] = pV0;
                m_Vertexes[1] = pV1;
                m_Vertexes[0].RelatedEdges.Add(this);
                m_Vertexes[1].RelatedEdges.Add(this);
            }
            #endregion

            #region 属性
            /// <summary>
            /// 边的端点
            /// </summary>
            public Vertex[] Vertexes
            {
                get
                {
                    return m_Vertexes;
                }
            }

            /// <summary>
            /// 边所相关的三角形
            /// </summary>
            public Triangle[] Triangles
            {
                get
                {
                    return m_Triangles;
                }
            }

            public override string ToString()
            {
                return m_Vertexes[0].ToString() + ", " + m_Vertexes[1].ToString() + ", ";
            }
            #endregion
        }
        #endregion

        //三角形剖分的根结点 -- 三角形和边与点的多线索链表，链表是双向适用的，可以从头到尾，也可以从尾到头统计
        Vertex Low;
        /// <summary>
        /// Low and High are the box corners given to the constructor. They are used only to size
        /// the enclosing triangle.
        /// </summary>
        Vertex High;
        /// <summary>
        /// Sentinel roots. An empty chain has its root pointing to itself, so walks stop on
        /// reaching the root again.
        /// </summary>
        Vertex m_VertexRoot;
        Edge m_EdgeRoot;
        Triangle m_TriangleRoot;

        /// <summary>
        /// The enclosing triangle's corners are kept so that RemoveOutterTriangle can find every
        /// triangle built on them.
        /// </summary>
        Vertex m_OutterFoot1 = null;
        Vertex m_OutterFoot2 = null;
        Vertex m_OutterFoot3 = null;
        #region 初始化框架
        /// <summary>
        /// Each chain has a sentinel root that points to itself when empty. The root triangle is a
        /// small dummy that is never part of the mesh.
        /// </summary>
        private void UpdateRoot()
        {
            m_VertexRoot = new Vertex();
            m_VertexRoot.Head = m_VertexRoot;
            m_VertexRoot.Tail = m_VertexRoot;

            // The edge root needs two vertices of its own because the Edge constructor registers
            // on both ends.
            m_EdgeRoot = new Edge(new Vertex(), new Vertex());
            m_EdgeRoot.Head = m_EdgeRoot;
            m_EdgeRoot.Tail = m_EdgeRoot;

            // The corners are not collinear, so the vertex constructor computes the circle without
            // reaching its catch.
            m_TriangleRoot = new Triangle(new Vertex(0, 0,0), new Vertex(0, 1, 0), new Vertex(1, 0, 0));
            m_TriangleRoot.Head = m_TriangleRoot;
            m_TriangleRoot.Tail = m_TriangleRoot;
        }      
        /// <summary>
        /// 计算超级三角形
        /// </summary>
        /// <returns></returns>
        private Triangle CalcSupperTriangle()
        {
            // The midpoint of the box.
            double YMiddle = (High.Y + Low.Y) / 2;
            double XMiddle = (High.X + Low.X) / 2;
            // Three times half the box diagonal. For a box from (0,0) to (10,10), the middle is
            // (5,5) and DeltaMax is 3·√50 ≈ 21.21.
            double DeltaMax = System.Math.Sqrt((XMiddle - High.X) * (XMiddle - High.X) + (YMiddle - High.Y) * (YMiddle - High.Y)) * 3;
            //超三角形是一个等边三角形，边长是三倍的两个变化量中的大的，发现太大了，计算量很大
            double HalfAngle = System.Math.PI / 8;
            // TAN is cot(π/8) ≈ 2.414, which sets how far the base corners spread sideways.
            double TAN = 1 / System.Math.Tan(HalfAngle);
            Vertex v1 = new Vertex(XMiddle - DeltaMax * TAN, YMiddle - DeltaMax);
            Vertex v2 = new Vertex(XMiddle + DeltaMax * TAN, YMiddle - DeltaMax);
            // Continuing the example, the corners are about (-46.21,-16.21), (56.21,-16.21) and
            // (5,35). The right side reaches x = 30 at y = 10, so the box corner (10,10) lies well
            // inside. These corners have Z 0, and √2 is cast to single precision.
            Vertex v3 = new Vertex(XMiddle, YMiddle + DeltaMax * (float)System.Math.Sqrt(2));

            // The apex is vertex 0, so edge 0 runs from the apex to the left base corner.
            Triangle pTriangle = new Triangle(v3, v1, v2);
            m_OutterFoot1 = v1;
            m_OutterFoot2 = v2;
            m_OutterFoot3 = v3;
            return pTriangle;
        }
        #endregion
        /// <summary>
        /// 添加一个所在时相关的三角形查询项
        /// </summary>
        internal int LocateTag
        {
            get
            {
                return m_LocateTag;
            }
        }

        /// <summary>
        /// FIFO of edges waiting for the empty-circle check. SpliteTriangle and CheckEdge fill it,
        /// and CalcQueue drains it after each piece that SpliteTriangle adds.
        /// </summary>
        List<Edge> m_Queue = new List<Edge>();
        /// <summary>
        /// Incremented once per locate walk, so tags left by earlier walks no longer match.
        /// </summary>
        int m_LocateTag = 0;
        /// <summary>
        /// 构造
        /// </summary>
        public Delaunay(double XLow, double YLow, double XHigh, double YHigh)
        {
            // UpdateRoot must run first because AddTriangleToChain links into m_TriangleRoot.
            // Points outside the box can still be inserted if they fall inside the enclosing
            // triangle.
            Low = new Vertex(XLow, YLow);
            High = new Vertex(XHigh, YHigh);

            UpdateRoot();
            Triangle superTriangle = CalcSupperTriangle();
            // Registers the enclosing triangle on its own three edges; AddTriangleToChain repeats
            // this harmlessly.
            superTriangle.UpdateTriangleOfEdges();
            AddTriangleToChain(superTriangle);
        }
        /// <summary>
        /// 添加点集
        /// </summary>
        /// <param name="v"></param>
        public void AddDelaunayPoints(PointD[] Vertexes)
        {
            // An array of fewer than three points adds nothing at all.
            if (Vertexes.Length < 3)
                return;

            //进行Dt三角剖分
            PointD prePoint = new PointD(double.NaN, double.NaN,0);
            // prePoint starts at NaN, so the first point never compares equal to it.
            for (int i = 0; i < Vertexes.Length; i++)
            {
                Vertex oV = new Vertex(Vertexes[i]);
                // Only a repeat of the previously accepted point in X and Y is skipped, whatever
                // its Z. A repeat of an earlier, non-adjacent point is not caught here.
                if (prePoint.X == oV.X && prePoint.Y == oV.Y)
                    continue;
                prePoint = Vertexes[i];

                // The vertex enters the chain before it is located. If no triangle holds it, it is
                // removed again; it has no edges yet, so only its links change.
                AddVertexToChain(oV);
                Triangle pTriangle = GetTriangleByVertex(oV);
                if (pTriangle != null)
                {
                    // Taking the host triangle out first frees its slots on the old edges. This
                    // lets the new pieces register there without an edge holding three triangles,
                    // and leaves the triangle across each old edge as the only one in its slots.
                    RemoveTriangleFromChain(pTriangle);
                    SpliteTriangle(pTriangle, oV);
                    //标志待优化的边集
                    //三角形分裂后，加入新点，剔除原有对象，然后对涉及快查对象寻优，使Delaunue化
                    //剖分寻优，将三个相关边加入到待优化队列中，对每个边寻优
                    //直到队列中全部寻优完毕
                }
                else
                {
                    RemoveVertexFromChain(oV);
                }
            }
        }
        /// <summary>
        /// 移除框架三角形
        /// </summary>
        public void RemoveOutterTriangle()
        {
            // Removes every triangle registered on an edge built on each enclosing corner. The
            // corners were never chained, so their null links skip the unlink step, and triangles
            // next to the removed ones keep an empty slot on their outer edge.
            RemoveVertexFromChain(m_OutterFoot1);
            RemoveVertexFromChain(m_OutterFoot2);
            RemoveVertexFromChain(m_OutterFoot3);
        }
        /// <summary>
        /// 获取新增的所有在三角形
        /// </summary>
        /// <returns></returns>
        public List<Triangle> GetTriangles()
        {
            List<Triangle> pList = new List<Triangle>();
            // Walks Tail from the root, so the list runs from oldest to newest. The list is a
            // snapshot: later cuts do not change it, though they may take some of its triangles
            // out of the chain.
            Triangle pTrian = m_TriangleRoot.Tail;
            while (pTrian != m_TriangleRoot)
            {
                pList.Add(pTrian);
                pTrian = pTrian.Tail;
                if (pTrian == null)
                    break;
            }
            return pList;
        }
        /// <summary>
        /// 获取点对象中三角形
        /// </summary>
        /// <param name="vertex"></param>
        /// <returns></returns>
        public Triangle GetTriangleByVertex(Vertex vertex)
        {
            // A new counter value makes all old tags stale. The walk starts at the root's Head,
            // the most recently added triangle.
            m_LocateTag++;
            return GetTriangleByVertex(m_TriangleRoot.Head, vertex);
        }
        /// <summary>
        /// 获取指定点的所在三角形
        /// </summary>
        /// <param name="Tri"></param>
        /// <param name="Vert"></param>
        /// <returns></returns>
        internal Triangle ScanTriangleByVertex(Vertex vertex)
        {
            // Linear scan with the same inside test, going from newest to oldest through Head; it
            // costs one test per triangle.
            Triangle pTriangle = m_TriangleRoot.Head;
            while (pTriangle != m_TriangleRoot)
            {
                if (pTriangle.IsPointInTriangle(vertex))
                    return pTriangle;
                pTriangle = pTriangle.Head;
            }
            return null;
        }
        /// <summary>
        /// 获取指定点的所在三角形
        /// </summary>
        /// <param name="Tri"></param>
        /// <param name="Vert"></param>
        /// <returns></returns>
        private Triangle GetTriangleByVertex(Triangle triangle, Vertex vertex)
        {
            // The triangle is marked before anything else, so no later step of this walk returns
            // to it.
            triangle.LocateTag = m_LocateTag;
            if (triangle.IsPointInTriangle(vertex))
                return triangle;
            int iIndex = -1;
            for (int i = 0; i < triangle.Edges.Length; i++)
            {
                Edge Edge = triangle.Edges[i];
                // An edge already tested in this walk is skipped, including the one just crossed
                // to get here, so the walk never goes back through it.
                if (Edge.LocateTag != m_LocateTag)
                {
                    Edge.LocateTag = m_LocateTag;
                    // The first untested edge that the ray from the centroid toward the point
                    // crosses ahead is taken. A ray through a corner can cross two edges, and then
                    // the lower index wins.
                    if (triangle.IsRayFromOriginIntersecEdge(i, vertex.GetVector3()))
                    {
                        iIndex = i;
                        break;
                    }
                }
            }
            // If no untested edge is crossed, the walk gives up, and AddDelaunayPoints drops the
            // point.
            if (iIndex == -1)
                return null;

            //寻找通过边的三角形
            Triangle NextTrian = null;
            // The next triangle is whichever slot of the crossed edge holds a triangle other than
            // this one.
            if ((triangle.Edges[iIndex].Triangles[0] != null) && (triangle.Edges[iIndex].Triangles[0] != triangle))
            {
                NextTrian = triangle.Edges[iIndex].Triangles[0];
            }
            else if ((triangle.Edges[iIndex].Triangles[1] != null) && (triangle.Edges[iIndex].Triangles[1] != triangle))
                NextTrian = triangle.Edges[iIndex].Triangles[1];
            // An edge with only this triangle lies on the outside of the mesh, so the point is
            // beyond it and null is returned.
            if (NextTrian == null)
            {
                return null;
            }
            // Each step recurses, so stack depth grows with the number of triangles walked.
            if (NextTrian.LocateTag != m_LocateTag)    // 避免循环检索
                return GetTriangleByVertex(NextTrian, vertex);
            else
                return null;
        }
        /// <summary>
        /// 检测边是否满足空圆特性，若不满足则修改三角形连接情况
        /// </summary>
        /// <param name="EdgeToBeCheck"></param>
        private void CheckEdge(Edge edge)
        {
            // The flip step: the common edge of two triangles is replaced by the diagonal joining
            // their far corners when one triangle's far corner lies inside the other's
            // circumcircle.
            Triangle Triangle1 = edge.Triangles[0];
            Triangle Triangle2 = edge.Triangles[1];
            #region 如果第二个三角形对象为空，则不对应重新剖分
            // An edge with only one triangle has nothing to flip against.
            if (Triangle1 ==  null ||Triangle2 == null)
                return;
            #endregion

            #region 寻找和指定边不相关的点
            // Finds the corner of Triangle1 that Triangle2 lacks and tests it against Triangle2's
            // circle. Shared corners are skipped, and a corner outside or on the circle ends the
            // check with no change.
            for (int i = 0; i < 3; i++)
            {
                Vertex v1 = Triangle1.Vertexes[i];
                bool bFind = false;
                for (int j = 0; j < 3; j++)
                {
                    if (Triangle2.Vertexes[j] == v1)
                    {
                        bFind = true;
                        break;
                    }
                }
                #region 判断指定顶点是否在三角形2的外接圆中
                if (!bFind)
                {
                    // Containment uses the 2D circumradius and is strict, so a point exactly on
                    // the circle causes no flip, and four points on one circle do not flip back
                    // and forth for ever.
                    if (!Triangle2.IsPointInCircumCircle(v1)) // 如果该连线符合Delaunay三角条件,返回
                        return;
                }
                #endregion
            }
            #endregion
            #region 判断公共边
            // The common edge is found by reference. Two triangles share an Edge object only when
            // both were built from it, as the split and flip code do.
            int index1 = -1;
            int index2 = -1;
            Edge pCommEdge = null;
            for (int i = 0; i < 3; i++)
            {
                for (int j = 0; j < 3; j++)
                {
                    if (Triangle1.Edges[i] == Triangle2.Edges[j])
                    {
                        index1 = i;
                        index2 = j;
                        pCommEdge = Triangle1.Edges[i];
                        break;
                    }
                    else if (index1 != -1)
                        break;
                }
            }
            // Reaching here without a shared edge object means the two slots held triangles built
            // from separate edges.
            if (pCommEdge == null)
                throw new Exception("check edge no Comm Edge");
            #endregion

            #region 判断非公共边
            Edge NewEdge = null;
            Vertex NewV1 = null;
            Vertex NewV2 = null;
            // NewV1 and NewV2 are the far corners, one in each triangle, that the new diagonal
            // will join.
            for (int i = 0; i < 3; i++)
            {
                if (!((Triangle1.Vertexes[i] == pCommEdge.Vertexes[0]) || (Triangle1.Vertexes[i] == pCommEdge.Vertexes[1])))
                {
                    NewV1 = Triangle1.Vertexes[i];
                }

                if (!((Triangle2.Vertexes[i] == pCommEdge.Vertexes[0]) || (Triangle2.Vertexes[i] == pCommEdge.Vertexes[1])))
                {
                    NewV2 = Triangle2.Vertexes[i];
                }

            }
            if (NewV1 == null || NewV2 == null)
                throw new Exception("CheckEdge error");
            #endregion
            #region 三角形剖分后的分割与重新划分
            //重新划分三角形
            RemoveTriangleFromChain(Triangle1);
            // Both triangles leave the chain and their edge slots before the new pair is made.
            // Otherwise an outer edge would still hold two triangles and UpdateTriangleOfEdges
            // would throw.
            Triangle1.RemoveTriangleOfEdges();
            RemoveTriangleFromChain(Triangle2);
            Triangle2.RemoveTriangleOfEdges();

            //生成新的边
            NewEdge = new Edge(NewV1, NewV2);
            // The new diagonal joins the edge chain; the old common edge is left with both slots
            // empty.
            AddEdgeToChain(NewEdge);
            // Example: with common edge AB, Triangle1 ABC and Triangle2 ABD, the outer edges are
            // AC, BC and AD, BD. Only the pairs (AC,AD) and (BC,BD) share an end, so the loops
            // build ACD and BCD around the new edge CD.
            for (int i = 0; i < 3; i++)
            {
                if (i == index1)
                    continue;
                for (int j = 0; j < 3; j++)
                {
                    if (j == index2)
                        continue;
                    Edge OuterEdge1 = Triangle1.Edges[i];
                    Edge OuterEdge2 = Triangle2.Edges[j];
                    if ((OuterEdge1.Vertexes[0] == OuterEdge2.Vertexes[0]) || (OuterEdge1.Vertexes[0] == OuterEdge2.Vertexes[1]) || (OuterEdge1.Vertexes[1] == OuterEdge2.Vertexes[0]) || OuterEdge1.Vertexes[1] == OuterEdge2.Vertexes[1])
                    {
                        try
                        {
                            // A piece that is flat in X and Y throws while being built and is
                            // skipped, so the catch drops only that triangle.
                            Triangle NewTriangle = new Triangle(OuterEdge1, OuterEdge2, NewEdge);
                            NewTriangle.UpdateTriangleOfEdges();
                            AddTriangleToChain(NewTriangle);

                            // The outer edges are queued because the corner across them has
                            // changed, so their empty-circle state may have changed too.
                            AddEdgeToQueue(OuterEdge1);
                            AddEdgeToQueue(OuterEdge2);
                        }
                        catch
                        {
                        }
                    }                    
                }
            }
            #endregion
        }

        private void AddVertexToChain(Vertex vert)
        {                      
            // The new vertex is inserted right after the root on the Head side, so it becomes the
            // newest; the triangle and edge chains use the same pattern.
            Vertex head = m_VertexRoot.Head;
            m_VertexRoot.Head = vert;
            vert.Tail = m_VertexRoot;
            vert.Head = head;
            head.Tail = vert;
        }

        private void RemoveTriangleFromChain(Triangle TriangleToBeDelete)
        {
            //下一个对象
            Triangle NextTriangle = TriangleToBeDelete.Head;
            //前一个对象
            Triangle LastTriangle = TriangleToBeDelete.Tail;
            //前一个对象这接指定对象的下一个对象
            NextTriangle.Tail = LastTriangle;
            // The chain is circular, so both neighbours exist. The triangle must be in the chain,
            // since its Head and Tail are read without a null check.
            LastTriangle.Head = NextTriangle;
            // Null links mark the triangle as out of the chain. The call after them also clears
            // its slots on the edges, so neighbours no longer see it.
            TriangleToBeDelete.Tail = null;
            TriangleToBeDelete.Head = null;
            TriangleToBeDelete.RemoveTriangleOfEdges();
        }

        private void RemoveEdgeFromChain(Edge EdgeToBeDelete)
        {
            // Each removal clears that triangle's slot on this edge, so slot 1 is read after slot
            // 0's triangle has already gone.
            if (EdgeToBeDelete.Triangles[0] != null)
                RemoveTriangleFromChain(EdgeToBeDelete.Triangles[0]);
            if (EdgeToBeDelete.Triangles[1] != null)
                RemoveTriangleFromChain(EdgeToBeDelete.Triangles[1]);

            // The null checks let this run on edges that were never chained.
            if (EdgeToBeDelete.Head != null)
                EdgeToBeDelete.Head.Tail = EdgeToBeDelete.Tail;
            if (EdgeToBeDelete.Tail != null)
                EdgeToBeDelete.Tail.Head = EdgeToBeDelete.Head;

            EdgeToBeDelete.Head = null;
            EdgeToBeDelete.Tail = null;
        }

        private void RemoveVertexFromChain(Vertex VertexToBeDelete)
        {
            // Walks every edge ever built on the vertex, stale ones included. Those have empty
            // slots and so remove nothing.
            for (int i = 0; i < VertexToBeDelete.RelatedEdges.Count; i++)
            {
                RemoveEdgeFromChain(VertexToBeDelete.RelatedEdges[i]);
            }

            // Enclosing corners and cut vertices have null links and skip this unlink.
            if (VertexToBeDelete.Head != null)
                VertexToBeDelete.Head.Tail = VertexToBeDelete.Tail;

            if (VertexToBeDelete.Tail != null)
                VertexToBeDelete.Tail.Head = VertexToBeDelete.Head;

            VertexToBeDelete.Head = null;
            VertexToBeDelete.Tail = null;
        }

        private void AddTriangleToChain(Triangle TriangleToBeAdded)
        {           
            // The new triangle becomes the root's Head, the newest in the chain.
            Triangle HeadTriangle = m_TriangleRoot.Head;
            HeadTriangle.Tail = TriangleToBeAdded;
            TriangleToBeAdded.Tail = m_TriangleRoot;
            TriangleToBeAdded.Head = HeadTriangle;
            m_TriangleRoot.Head = TriangleToBeAdded;

            // Registers the triangle on its edges after linking it, so an edge that already holds
            // two other triangles throws here.
            TriangleToBeAdded.UpdateTriangleOfEdges();
        }

        private void AddEdgeToChain(Edge edge)
        {
            // Same insertion pattern as the triangle chain.
            Edge HeadEdge = m_EdgeRoot.Head;
            HeadEdge.Tail = edge;
            edge.Tail = m_EdgeRoot;
            edge.Head = HeadEdge;
            m_EdgeRoot.Head = edge;
        }
        /// <summary>
        /// 剖分三角形
        /// </summary>
        /// <param name="Triangle"></param>
        /// <param name="vert"></param>
        private void SpliteTriangle(Triangle Triangle, Vertex vert)
        {
            // One spoke runs from each old corner to the new point. The host triangle must already
            // be out of the chain, with its slots on the old edges cleared.
            Edge[] edge = new Edge[3];
            edge[0] = new Edge(Triangle.Vertexes[0], vert);
            edge[1] = new Edge(Triangle.Vertexes[1], vert);
            edge[2] = new Edge(Triangle.Vertexes[2], vert);
            AddEdgeToChain(edge[0]);
            AddEdgeToChain(edge[1]);
            AddEdgeToChain(edge[2]);

            // One piece is built per old edge, and flips run after each piece, before the later
            // pieces exist.
            for (int i = 0; i < 3; i++)
            {
                Edge OldEdge = Triangle.Edges[i];

                int selectIndex = -1;
                int selectIndex1 = -1;
                // Picks the two spokes whose corner end lies on the old edge. For corners A, B, C
                // and old edge AB, these are A–P and B–P.
                for (int j = 0; j < 3; j++)
                {
                    if (edge[j].Vertexes[0] == OldEdge.Vertexes[0] || edge[j].Vertexes[0] == OldEdge.Vertexes[1])
                    {
                        if (selectIndex == -1)
                            selectIndex = j;
                        else
                            selectIndex1 = j;
                    }
                }
                // Fewer than two matches would mean the old edge does not join two of this
                // triangle's corners.
                if (selectIndex == -1 || selectIndex1 == -1)
                    throw new Exception("error: SpliteTriangle");
                // A point on the old edge would make this piece flat. The triangle across the old
                // edge is split in two at the point instead, by a spoke from its far corner, and
                // the old edge leaves the mesh.
                if (Triangle.PointOnSegment(vert.GetVector3(), OldEdge.Vertexes[0].GetVector3(), OldEdge.Vertexes[1].GetVector3()) == 0)
                {
                    Triangle Neighbour = OldEdge.Triangles[0] != null ? OldEdge.Triangles[0] : OldEdge.Triangles[1];
                    // With no triangle across a hull edge, nothing is built on this side, so no
                    // flat piece is made there.
                    if (Neighbour == null)
                        continue;
                    RemoveTriangleFromChain(Neighbour);
                    Edge Spoke = null;
                    // The spoke starts at the neighbour's corner that is not on the old edge.
                    for (int j = 0; j < 3; j++)
                    {
                        if (Neighbour.Vertexes[j] != OldEdge.Vertexes[0] && Neighbour.Vertexes[j] != OldEdge.Vertexes[1])
                            Spoke = new Edge(Neighbour.Vertexes[j], vert);
                    }
                    AddEdgeToChain(Spoke);
                    for (int j = 0; j < 3; j++)
                    {
                        Edge Side = Neighbour.Edges[j];
                        if (Side == OldEdge)
                            continue;
                        // Each other side meets the old edge at one end, and that end's spoke
                        // closes its piece.
                        Edge Near = (Side.Vertexes[0] == edge[selectIndex].Vertexes[0] || Side.Vertexes[1] == edge[selectIndex].Vertexes[0]) ? edge[selectIndex] : edge[selectIndex1];
                        // Example: old edge AB with neighbour ABD and spoke D–P gives ADP from
                        // side AD and BDP from side BD. AB then belongs to no triangle.
                        AddTriangleToChain(new Triangle(Side, Near, Spoke));
                        AddEdgeToQueue(Side);
                    }
                    // The neighbour's outer sides are checked right away, as for the regular
                    // pieces.
                    CalcQueue();
                    continue;
                }
                // The regular piece is made from the two spokes and the old edge; for old edge AB
                // this is triangle ABP.
                Triangle NewTriangle = new Triangle(edge[selectIndex], edge[selectIndex1], OldEdge);
                NewTriangle.UpdateTriangleOfEdges();
                AddTriangleToChain(NewTriangle);

                //加入候选边，进行递归处理
                AddEdgeToQueue(OldEdge);
                // Only the old edge is queued here, not the spokes. Its check against the triangle
                // across it may start further flips.
                CalcQueue();
            }
        }

        private void CalcQueue()
        {
            // CheckEdge can append while this loop runs, and the loop ends only when no edge is
            // waiting. RemoveAt(0) keeps the order first in, first out.
            while (m_Queue.Count > 0)
            {
                Edge edge = m_Queue[0];
                m_Queue.RemoveAt(0);
                CheckEdge(edge);
            }
        }

        private void AddEdgeToQueue(Edge edge)
        {
            // Duplicates are allowed, and a repeated edge is simply checked again against whatever
            // triangles it holds then.
            m_Queue.Add(edge);
        }

        #region 断层影响
        /// <summary>
        /// 重新划分所在三角形
        /// </summary>
        /// <param name="triangle"></param>
        /// <param name="xSegment"></param>
        /// <param name="IntersectPointCount"></param>
        private void RedoTriangleByIntersectPoint(Triangle triangle,XSegment[] xSegment,int IntersectPointCount)
        {
            // Any exception in the steps below is swallowed, and the mesh keeps whatever changes
            // were already made.
            try
            {
                // Only one or two crossings change anything; zero, three or more leave the
                // triangle as it is.
                if (IntersectPointCount == 2)
                {
                    // Collects the crossed edges in edge order.
                    XSegment[] Xs = new XSegment[2];
                    int index = 0;
                    for (int i = 0; i < xSegment.Length; i++)
                    {
                        if (xSegment[i].IsIntersect)
                            Xs[index++] = xSegment[i];
                    }
                    //共点重新构造四个三角形，应该最后组成一个四面体
                    if (Xs[0].StartPoint.X == Xs[1].EndPoint.X && Xs[0].StartPoint.Y == Xs[1].EndPoint.Y
                        && Xs[0].StartPoint.Z == Xs[1].EndPoint.Z)
                    {
                        //关键在构造顶点的时候，顶点的高程值是不是断层前的高程值
                        Vertex cVertex1 = new Vertex(Xs[0].IntersectPoint.X, Xs[0].IntersectPoint.Y, Xs[0].StartPoint.Z);
                        Vertex cVertex2 = new Vertex(Xs[1].IntersectPoint.X, Xs[1].IntersectPoint.Y, Xs[1].EndPoint.Z);

                        Vertex cVertex3 = new Vertex(Xs[0].IntersectPoint.X, Xs[0].IntersectPoint.Y, Xs[0].EndPoint.Z);
                        Vertex cVertex4 = new Vertex(Xs[1].IntersectPoint.X, Xs[1].IntersectPoint.Y, Xs[1].StartPoint.Z);

                        // The cut happens only when a crossing's two heights differ. With S at
                        // Z=10 and the far ends at 0, c1 has Z 10 and c3 has Z 0, so the triangle
                        // is split.
                        if (cVertex1.Z != cVertex3.Z || cVertex2.Z != cVertex4.Z)
                        {
                            // t1 is the corner piece at S's height. t2 and t3 cover the four-sided
                            // piece Xs[0].End, c3, c4, Xs[1].Start at the far heights. t4 and t5
                            // form the upright wall c1, c2, c4, c3 between the two heights. The
                            // corners are new Vertex objects, so the pieces share no vertex or
                            // edge with the triangles around them.
                            Triangle t1 = new Triangle(new Vertex(Xs[0].StartPoint), cVertex1, cVertex2);
                            Triangle t2 = new Triangle(new Vertex(Xs[0].EndPoint), cVertex3, cVertex4);
                            Triangle t3 = new Triangle(new Vertex(Xs[0].EndPoint), cVertex4, new Vertex(Xs[1].StartPoint));
                            Triangle t4 = new Triangle(cVertex1, cVertex2, cVertex4);
                            Triangle t5 = new Triangle(cVertex1, cVertex4, cVertex3);
                            // The old triangle is removed only after all five pieces have been
                            // built.
                            this.RemoveTriangleFromChain(triangle);
                            AddTriangleToChain(t1);
                            AddTriangleToChain(t2);
                            AddTriangleToChain(t3);
                            AddTriangleToChain(t4);
                            AddTriangleToChain(t5);
                        }                      
                    }
                    else if (Xs[0].StartPoint.X == Xs[1].StartPoint.X && Xs[0].StartPoint.Y == Xs[1].StartPoint.Y
                        && Xs[0].StartPoint.Z == Xs[1].StartPoint.Z)
                    {
                        // Both crossed edges start at the shared corner, so c1 and c2 take the
                        // start heights and c3 and c4 the end heights.
                        Vertex cVertex1 = new Vertex(Xs[0].IntersectPoint.X, Xs[0].IntersectPoint.Y, Xs[0].StartPoint.Z);
                        Vertex cVertex2 = new Vertex(Xs[1].IntersectPoint.X, Xs[1].IntersectPoint.Y, Xs[1].StartPoint.Z);

                        Vertex cVertex3 = new Vertex(Xs[0].IntersectPoint.X, Xs[0].IntersectPoint.Y, Xs[0].EndPoint.Z);
                        Vertex cVertex4 = new Vertex(Xs[1].IntersectPoint.X, Xs[1].IntersectPoint.Y, Xs[1].EndPoint.Z);

                        if (cVertex1.Z != cVertex3.Z || cVertex2.Z != cVertex4.Z)
                        {
                            // Same five-piece layout as above, with Xs[1].EndPoint as the far
                            // corner in t3.
                            Triangle t1 = new Triangle(new Vertex(Xs[0].StartPoint), cVertex1, cVertex2);
                            Triangle t2 = new Triangle(new Vertex(Xs[0].EndPoint), cVertex3, cVertex4);
                            Triangle t3 = new Triangle(new Vertex(Xs[0].EndPoint), cVertex4, new Vertex(Xs[1].EndPoint));
                            Triangle t4 = new Triangle(cVertex1, cVertex2, cVertex4);
                            Triangle t5 = new Triangle(cVertex1, cVertex4, cVertex3);
                            this.RemoveTriangleFromChain(triangle);
                            AddTriangleToChain(t1);
                            AddTriangleToChain(t2);
                            AddTriangleToChain(t3);
                            AddTriangleToChain(t4);
                            AddTriangleToChain(t5);
                        }
                    }
                    else if (Xs[0].EndPoint.X == Xs[1].EndPoint.X && Xs[0].EndPoint.Y == Xs[1].EndPoint.Y
                    && Xs[0].EndPoint.Z == Xs[1].EndPoint.Z)
                    {
                        // Both crossed edges end at the shared corner, so c1 and c2 take the end
                        // heights and the far pieces are built on the start points.
                        Vertex cVertex1 = new Vertex(Xs[0].IntersectPoint.X, Xs[0].IntersectPoint.Y, Xs[0].EndPoint.Z);
                        Vertex cVertex2 = new Vertex(Xs[1].IntersectPoint.X, Xs[1].IntersectPoint.Y, Xs[1].EndPoint.Z);

                        Vertex cVertex3 = new Vertex(Xs[0].IntersectPoint.X, Xs[0].IntersectPoint.Y, Xs[0].StartPoint.Z);
                        Vertex cVertex4 = new Vertex(Xs[1].IntersectPoint.X, Xs[1].IntersectPoint.Y, Xs[1].StartPoint.Z);

                        if (cVertex1.Z != cVertex3.Z || cVertex2.Z != cVertex4.Z)
                        {
                            Triangle t1 = new Triangle(new Vertex(Xs[0].EndPoint), cVertex1, cVertex2);
                            Triangle t2 = new Triangle(new Vertex(Xs[0].StartPoint), cVertex3, cVertex4);
                            Triangle t3 = new Triangle(new Vertex(Xs[0].StartPoint), cVertex4, new Vertex(Xs[1].StartPoint));
                            Triangle t4 = new Triangle(cVertex1, cVertex2, cVertex4);
                            Triangle t5 = new Triangle(cVertex1, cVertex4, cVertex3);
                            this.RemoveTriangleFromChain(triangle);
                            AddTriangleToChain(t1);
                            AddTriangleToChain(t2);
                            AddTriangleToChain(t3);
                            AddTriangleToChain(t4);
                            AddTriangleToChain(t5);
                        }
                    }
                    else if (Xs[0].EndPoint.X == Xs[1].StartPoint.X && Xs[0].EndPoint.Y == Xs[1].StartPoint.Y
                    && Xs[0].EndPoint.Z == Xs[1].StartPoint.Z)
                    {
                        // Xs[0] ends where Xs[1] starts, so c1 takes Xs[0]'s end height and c2
                        // takes Xs[1]'s start height.
                        Vertex cVertex1 = new Vertex(Xs[0].IntersectPoint.X, Xs[0].IntersectPoint.Y, Xs[0].EndPoint.Z);
                        Vertex cVertex2 = new Vertex(Xs[1].IntersectPoint.X, Xs[1].IntersectPoint.Y, Xs[1].StartPoint.Z);

                        Vertex cVertex3 = new Vertex(Xs[0].IntersectPoint.X, Xs[0].IntersectPoint.Y, Xs[0].StartPoint.Z);
                        Vertex cVertex4 = new Vertex(Xs[1].IntersectPoint.X, Xs[1].IntersectPoint.Y, Xs[1].EndPoint.Z);

                        if (cVertex1.Z != cVertex3.Z || cVertex2.Z != cVertex4.Z)
                        {
                            Triangle t1 = new Triangle(new Vertex(Xs[0].EndPoint), cVertex1, cVertex2);
                            Triangle t2 = new Triangle(new Vertex(Xs[0].StartPoint), cVertex3, cVertex4);
                            Triangle t3 = new Triangle(new Vertex(Xs[0].StartPoint), cVertex4, new Vertex(Xs[1].EndPoint));
                            Triangle t4 = new Triangle(cVertex1, cVertex2, cVertex4);
                            Triangle t5 = new Triangle(cVertex1, cVertex4, cVertex3);
                            this.RemoveTriangleFromChain(triangle);
                            AddTriangleToChain(t1);
                            AddTriangleToChain(t2);
                            AddTriangleToChain(t3);
                            AddTriangleToChain(t4);
                            AddTriangleToChain(t5);
                        }
                    }
                }
                else if (IntersectPointCount == 1)
                {
                    //分裂三角形为方程一个接触点，一个交叉点，两个エ字点
                    XSegment[] Xs = new XSegment[1];
                    // A single crossing means the polyline enters through one edge without leaving
                    // through another; crossings exactly at corners are not counted.
                    int index = 0;
                    for (int i = 0; i < xSegment.Length; i++)
                        if (xSegment[i].IsIntersect)
                            Xs[index++] = xSegment[i];

                    // The corner matching neither end of the crossed edge in 3D is taken; it
                    // starts as vertex 0 in case every corner matches.
                    Vertex nVertex = triangle.Vertexes[0];
                    for (int i = 0; i < triangle.Vertexes.Length; i++)
                    {
                        if (Xs[0].StartPoint.X == triangle.Vertexes[i].X && Xs[0].StartPoint.Y == triangle.Vertexes[i].Y
                            && Xs[0].StartPoint.Z == triangle.Vertexes[i].Z)
                            continue;
                        else if (Xs[0].EndPoint.X == triangle.Vertexes[i].X && Xs[0].EndPoint.Y == triangle.Vertexes[i].Y
                            && Xs[0].EndPoint.Z == triangle.Vertexes[i].Z)
                            continue;
                        else
                        {
                            nVertex = triangle.Vertexes[i];
                            break;
                        }                        
                    }

                    // Two vertices at the crossing point, carrying the heights of the crossed
                    // edge's two ends.
                    Vertex cVertex1 = new Vertex(Xs[0].IntersectPoint.X, Xs[0].IntersectPoint.Y, Xs[0].StartPoint.Z);
                    Vertex cVertex2 = new Vertex(Xs[0].IntersectPoint.X, Xs[0].IntersectPoint.Y, Xs[0].EndPoint.Z);
                    if (cVertex1.Z != cVertex2.Z)
                    {
                        // t1 and t3 lie on either side, and t2 stands upright between the two
                        // heights. nVertex is the mesh's own vertex object, so the new edges also
                        // register on it.
                        Triangle t1 = new Triangle(new Vertex(Xs[0].StartPoint), cVertex1, nVertex);
                        Triangle t2 = new Triangle(cVertex1, nVertex, cVertex2);
                        Triangle t3 = new Triangle(cVertex2, nVertex, new Vertex(Xs[0].EndPoint));
                        this.RemoveTriangleFromChain(triangle);
                        AddTriangleToChain(t1);
                        AddTriangleToChain(t2);
                        AddTriangleToChain(t3);
                    }
                }
            }
            catch { }
        }
        /// <summary>
        /// 根据结点的线性对象分割所属三角形
        /// </summary>
        /// <param name="pNode"></param>
        public void FractureA(double[,] FractureData)
        {
            // The snapshot is taken once, so triangles made by earlier segments are not revisited,
            // while replaced ones stay in the list.
            List<Triangle> Triangles = GetTriangles();

            // Each row of FractureData is one polyline point, with X in column 0 and Y in column
            // 1. n rows give n−1 segments, and fewer than two rows do nothing.
            for (int i = 0; i < FractureData.GetLength(0) - 1; i++)
            {
                Vertex StartVertex = null;
                Vertex EndVertex = null;
                PointD StartPoint = new PointD(FractureData[i, 0], FractureData[i, 1],0);
                PointD EndPoint = new PointD(FractureData[i + 1, 0], FractureData[i + 1, 1],0);

                for (int j = 0; j < Triangles.Count; j++)
                {
                    Triangle triangle = Triangles[j];
                    // A triangle that holds an end of the segment is cut as well, as Fracture
                    // cuts it.
                    if (StartVertex == null)
                    {
                        // The segment ends have height 0 because the crossing tests use only X and
                        // Y.
                        StartVertex = new Vertex(StartPoint.X, StartPoint.Y);
                    }
                    if (EndVertex == null)
                    {
                        EndVertex = new Vertex(EndPoint.X, EndPoint.Y);
                    }

                    XSegment[] xSegment = new XSegment[triangle.Edges.Length];
                    PointD v = new PointD();
                    int IntersectCount = 0;
                    for (int k = 0; k < triangle.Edges.Length; k++)
                    {
                        Delaunay.Vertex[] bVertex = triangle.Edges[k].Vertexes;
                        xSegment[k] = new XSegment();
                        xSegment[k].StartPoint = bVertex[0].GetVector3();
                        xSegment[k].EndPoint = bVertex[1].GetVector3();
                        xSegment[k].IsIntersect = false;
                        // A crossing must lie strictly inside both the edge and the segment, so a
                        // segment ending on an edge or passing through a corner is not counted.
                        int iRet = Triangle.SegmentXSegment(xSegment[k].StartPoint, xSegment[k].EndPoint,
                            new PointD(StartVertex.X, StartVertex.Y, 0), new PointD(EndVertex.X, EndVertex.Y, 0), ref v);
                        if (iRet == 1)
                        {
                            // Also drops a crossing that equals either end of the edge exactly.
                            if (!(v.X == xSegment[k].StartPoint.X && v.Y == xSegment[k].StartPoint.Y) && !(v.X == xSegment[k].EndPoint.X && v.Y == xSegment[k].EndPoint.Y))
                            {
                                IntersectCount++;
                                xSegment[k].IntersectPoint = v;
                                xSegment[k].IsIntersect = true;
                            }
                        }
                    }
                    // Called for every triangle; a count of 0 leaves the triangle untouched.
                    RedoTriangleByIntersectPoint(triangle, xSegment, IntersectCount);
                }
            }
        }
        /// <summary>
        /// 根据结点的线性对象分割所属三角形
        /// </summary>
        /// <param name="pNode"></param>
        public void Fracture(double[,] FractureData)
        {
            // Each triangle in the snapshot is tested once against the whole polyline, with
            // crossings counted over all segments.
            List<Triangle> Triangles = GetTriangles();
            for (int i = 0; i < Triangles.Count; i++)
            {
                #region 判断是否相交
                // Reset for each triangle because SegmentXTrigenle adds to it through ref.
                int IntersectCount = 0;
                Triangle triangle = Triangles[i];

                XSegment[] xSegment = null;
                //判断是否相交
                xSegment = SegmentXTrigenle(triangle, FractureData, ref IntersectCount);
                #endregion
                // A triangle whose edges are crossed three or more times in total is left as it
                // was.
                RedoTriangleByIntersectPoint(triangle, xSegment, IntersectCount);
            }
        }  
        /// <summary>
        /// 线段和三角形进行关系判断
        /// </summary>
        /// <param name="triangle"></param>
        /// <param name="FractureData"></param>
        /// <param name="IntersectPointCount"></param>
        /// <returns></returns>
        private XSegment[] SegmentXTrigenle(Triangle triangle, double[,] FractureData, ref int IntersectPointCount)
        {
            // One record per triangle edge, holding its ends, its crossing flag and its crossing
            // point.
            PointD v = new PointD();
            Edge[] VSide = triangle.Edges;
            XSegment[] xSegment = new XSegment[VSide.Length];
            for (int i = 0; i < VSide.Length; i++)
            {
                Delaunay.Vertex[] bVertex = VSide[i].Vertexes;
                xSegment[i] = new XSegment();
                xSegment[i].StartPoint = bVertex[0].GetVector3();
                xSegment[i].EndPoint = bVertex[1].GetVector3();
                xSegment[i].IsIntersect = false;
                // Every polyline segment is tested against this edge. An edge crossed by several
                // segments adds one to the count for each but keeps only the last crossing point.
                for (int k = 0; k < FractureData.GetLength(0) - 1; k++)
                {
                    PointD FStartPoint = new PointD(FractureData[k, 0], FractureData[k, 1],0);
                    PointD FEndPoint = new PointD(FractureData[k + 1, 0], FractureData[k + 1, 1],0);

                    // The crossing point takes the edge start's Z.
                    if (Triangle.SegmentXSegment(xSegment[i].StartPoint, xSegment[i].EndPoint, FStartPoint, FEndPoint, ref v) == 1)
                    {
                        //排除共点情况
                        if (!(v.X == xSegment[i].StartPoint.X && v.Y == xSegment[i].StartPoint.Y) &&
                            !(v.X == xSegment[i].EndPoint.X && v.Y == xSegment[i].EndPoint.Y))
                        {
                            {
                                IntersectPointCount++;
                                xSegment[i].IntersectPoint = v;
                                xSegment[i].IsIntersect = true;
                            }
                        }
                    }
                }
            }
            return xSegment;
        }
        #endregion

        #region 排序与分组
        /// <summary>
        /// Numbers chained vertices from 0, oldest first, in the same order as GetVertexes. Index
        /// then equals the position in that list if nothing changes in between, while enclosing
        /// corners and cut vertices keep -1.
        /// </summary>
        public void UpdateIndex()
        {
            //建立顶点之间的索引关系
            Vertex temp = m_VertexRoot.Tail;
            // The walk stops at the root again, or on a null link.
            int iIndex = 0;
            while (temp != m_VertexRoot)
            {
                temp.Index = iIndex++;
                temp = temp.Tail;
                if (temp == null)
                    break;
            }
        }
        /// <summary>
        /// 获取所有的顶点列表
        /// </summary>
        /// <returns></returns>
        public List<Vertex> GetVertexes()
        {
            // Only inserted points appear, oldest first; enclosing corners, rejected points and
            // cut vertices are never in the chain.
            Vertex temp = m_VertexRoot.Tail;
            List<Vertex> list = new List<Vertex>();
            while (temp != m_VertexRoot)
            {
                list.Add(temp);
                temp = temp.Tail;
                if (temp == null)
                    break;
            }
            return list;
        }
        #endregion
    }
}
