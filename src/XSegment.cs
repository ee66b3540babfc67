/*
 * Plain value type pairing two segment endpoints with an intersection point and flag.
 */
using System;

namespace TALDANEX.Math.Graph3D
{
    struct XSegment
    {
        public Delaunay.PointD StartPoint;
        public Delaunay.PointD EndPoint;
        public Delaunay.PointD IntersectPoint;
        public bool IsIntersect;
    }
}
