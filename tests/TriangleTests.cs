/*
 * Checks IntersectRay against the unit right triangle in the z=0 plane. A straight-down ray from
 * height 3 over an inside point returns distance 3. A ray missing the triangle, or running
 * parallel to its plane, returns -1.
 */
using Microsoft.DirectX;
using TALDANEX.Math.Graph3D;
using Xunit;

namespace Triangulation.Tests
{
    public class TriangleTests
    {
        static readonly Vector3 V0 = new Vector3(0, 0, 0);
        static readonly Vector3 V1 = new Vector3(1, 0, 0);
        static readonly Vector3 V2 = new Vector3(0, 1, 0);

        [Fact]
        public void IntersectRay_GivesTheDistanceOrMinusOne()
        {
            Assert.Equal(3f, Triangle.IntersectRay(new Vector3(0.2f, 0.2f, 3), new Vector3(0, 0, -1), V0, V1, V2), 5);
            Assert.Equal(-1f, Triangle.IntersectRay(new Vector3(2, 2, 3), new Vector3(0, 0, -1), V0, V1, V2));
            Assert.Equal(-1f, Triangle.IntersectRay(new Vector3(0.2f, 0.2f, 3), new Vector3(1, 0, 0), V0, V1, V2));
        }
    }
}
