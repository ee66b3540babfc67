// Stand-in for Managed DirectX's Vector3, which no package registry serves. It holds only the
// members that Triangle.IntersectRay calls, and does the real vector arithmetic.

namespace Microsoft.DirectX
{
    public struct Vector3
    {
        public float X;
        public float Y;
        public float Z;

        public Vector3(float x, float y, float z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        public static Vector3 operator -(Vector3 Left, Vector3 Right)
        {
            return new Vector3(Left.X - Right.X, Left.Y - Right.Y, Left.Z - Right.Z);
        }

        public static Vector3 Cross(Vector3 Left, Vector3 Right)
        {
            return new Vector3(Left.Y * Right.Z - Left.Z * Right.Y,
                Left.Z * Right.X - Left.X * Right.Z,
                Left.X * Right.Y - Left.Y * Right.X);
        }

        public static float Dot(Vector3 Left, Vector3 Right)
        {
            return Left.X * Right.X + Left.Y * Right.Y + Left.Z * Right.Z;
        }
    }
}
