using System;

using Microsoft.DirectX;

namespace TALDANEX.Math.Graph3D
{
    public class Triangle
    {
        public static float IntersectRay(Vector3 Orig, Vector3 Dir, Vector3 V0, Vector3 V1, Vector3 V2)
        {
            float t, u, v;
            Vector3 E1 = V1 - V0;
            Vector3 E2 = V2 - V0;
            Vector3 P = Vector3.Cross(Dir, E2);
            //if determinant is near zero, ray lies in plane of triangle
            float det = Vector3.Dot(E1, P);

            Vector3 T;
            // Flipping T along with det keeps det positive, so the u and v bounds below compare
            // against det without dividing first.
            if (det > 0)
            {
                T = Orig - V0;
            }
            else
            {
                T = V0 - Orig;
                det = -det;
            }
            // A near-zero det means the ray is parallel to the triangle's plane, reported as a
            // miss with -1.
            if (det < 0.0001f)
                return -1;

            // Calculate U parameter and test bound
            u = Vector3.Dot(T, P);
            if (u < 0.0f || u > det)
                return -1;

            // Prepare to test V parameter
            Vector3 Q = Vector3.Cross(T, E1);

            // Calculate V parameter and test bound
            v = Vector3.Dot(Dir, Q);
            if (v < 0.0f || u + v > det)
                return -1;

            // Calculate t, scale parameters, ray intersects triangle
            t = Vector3.Dot(E2, Q);

            // Division is deferred until every bound test passes; only t is returned, measured in
            // multiples of Dir's length.
            float fInvDet = 1f / det;
            t *= fInvDet;
            u *= fInvDet;
            v *= fInvDet;

            return t;
        }

    }
}
