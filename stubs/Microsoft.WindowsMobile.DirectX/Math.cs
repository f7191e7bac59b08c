// Stand-in for Microsoft.WindowsMobile.DirectX (the Direct3D Mobile math types). Unlike the
// renderer stand-in beside it, this math is real: the game picks a tile under the pointer by
// unprojecting the pointer through these matrices. Row vectors as in Direct3D: v' = v * M.
using System;

namespace Microsoft.WindowsMobile.DirectX
{
    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z)
        {
            X = x; Y = y; Z = z;
        }

        public void Subtract(Vector3 source)
        {
            X -= source.X; Y -= source.Y; Z -= source.Z;
        }

        /// <summary>
        /// Internal in this stub, whereas the library's Vector3 exposes Cross, Dot, Normalize and
        /// TransformCoordinate as public static methods.
        /// </summary>
        internal static Vector3 Cross(Vector3 a, Vector3 b)
        {
            return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X);
        }

        internal static float Dot(Vector3 a, Vector3 b)
        {
            return a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        }

        internal static Vector3 Normalize(Vector3 v)
        {
            float len = (float)Math.Sqrt(Dot(v, v));
            return len == 0 ? v : new Vector3(v.X / len, v.Y / len, v.Z / len);
        }

        /// <summary>Point times matrix, with the perspective divide.</summary>
        internal static Vector3 TransformCoordinate(Vector3 v, Matrix m)
        {
            float x = v.X * m.M11 + v.Y * m.M21 + v.Z * m.M31 + m.M41;
            float y = v.X * m.M12 + v.Y * m.M22 + v.Z * m.M32 + m.M42;
            float z = v.X * m.M13 + v.Y * m.M23 + v.Z * m.M33 + m.M43;
            float w = v.X * m.M14 + v.Y * m.M24 + v.Z * m.M34 + m.M44;
            return new Vector3(x / w, y / w, z / w);
        }

        /// <summary>Screen point (pixels, depth 0..1) back to the object space of world.</summary>
        public static Vector3 Unproject(Vector3 v, Direct3D.Viewport viewport, Matrix projection, Matrix view, Matrix world)
        {
            Matrix inverse = Matrix.Invert(world * view * projection);
            Vector3 clip = new Vector3(
                (v.X - viewport.X) * 2f / viewport.Width - 1f,
                1f - (v.Y - viewport.Y) * 2f / viewport.Height,
                (v.Z - viewport.MinZ) / (viewport.MaxZ - viewport.MinZ));
            return TransformCoordinate(clip, inverse);
        }
    }

    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public static Matrix Identity
        {
            get
            {
                Matrix m = new Matrix();
                m.M11 = m.M22 = m.M33 = m.M44 = 1f;
                return m;
            }
        }

        public static Matrix operator *(Matrix a, Matrix b)
        {
            float[] x = a.ToArray(), y = b.ToArray(), r = new float[16];
            for (int i = 0; i < 4; i++)
                for (int j = 0; j < 4; j++)
                    for (int k = 0; k < 4; k++)
                        r[i * 4 + j] += x[i * 4 + k] * y[k * 4 + j];
            return FromArray(r);
        }

        public static Matrix RotationX(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            Matrix m = Identity;
            m.M22 = c; m.M23 = s; m.M32 = -s; m.M33 = c;
            return m;
        }

        public static Matrix RotationY(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            Matrix m = Identity;
            m.M11 = c; m.M13 = -s; m.M31 = s; m.M33 = c;
            return m;
        }

        public static Matrix RotationZ(float angle)
        {
            float c = (float)Math.Cos(angle), s = (float)Math.Sin(angle);
            Matrix m = Identity;
            m.M11 = c; m.M12 = s; m.M21 = -s; m.M22 = c;
            return m;
        }

        public static Matrix Scaling(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M11 = x; m.M22 = y; m.M33 = z;
            return m;
        }

        public static Matrix Translation(float x, float y, float z)
        {
            Matrix m = Identity;
            m.M41 = x; m.M42 = y; m.M43 = z;
            return m;
        }

        /// <summary>Left-handed perspective: the view looks down +z, depth maps to 0..1.</summary>
        public static Matrix PerspectiveFovLH(float fieldOfViewY, float aspectRatio, float znearPlane, float zfarPlane)
        {
            float yScale = 1f / (float)Math.Tan(fieldOfViewY / 2f);
            Matrix m = new Matrix();
            m.M11 = yScale / aspectRatio;
            m.M22 = yScale;
            m.M33 = zfarPlane / (zfarPlane - znearPlane);
            m.M34 = 1f;
            m.M43 = -znearPlane * zfarPlane / (zfarPlane - znearPlane);
            return m;
        }

        public static Matrix LookAtLH(Vector3 cameraPosition, Vector3 cameraTarget, Vector3 cameraUpVector)
        {
            Vector3 at = cameraTarget;
            at.Subtract(cameraPosition);
            Vector3 zaxis = Vector3.Normalize(at);
            Vector3 xaxis = Vector3.Normalize(Vector3.Cross(cameraUpVector, zaxis));
            Vector3 yaxis = Vector3.Cross(zaxis, xaxis);
            Matrix m = Identity;
            m.M11 = xaxis.X; m.M12 = yaxis.X; m.M13 = zaxis.X;
            m.M21 = xaxis.Y; m.M22 = yaxis.Y; m.M23 = zaxis.Y;
            m.M31 = xaxis.Z; m.M32 = yaxis.Z; m.M33 = zaxis.Z;
            m.M41 = -Vector3.Dot(xaxis, cameraPosition);
            m.M42 = -Vector3.Dot(yaxis, cameraPosition);
            m.M43 = -Vector3.Dot(zaxis, cameraPosition);
            return m;
        }

        /// <summary>Gauss-Jordan inverse with partial pivoting; a singular matrix gives NaN in every cell.</summary>
        public static Matrix Invert(Matrix source)
        {
            float[] a = source.ToArray(), r = Identity.ToArray();
            for (int col = 0; col < 4; col++)
            {
                int pivot = col;
                for (int row = col + 1; row < 4; row++)
                    if (Math.Abs(a[row * 4 + col]) > Math.Abs(a[pivot * 4 + col]))
                        pivot = row;
                if (a[pivot * 4 + col] == 0)
                    return FromArray(new float[] { float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN,
                        float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN, float.NaN });
                for (int k = 0; k < 4; k++)
                {
                    float t = a[col * 4 + k]; a[col * 4 + k] = a[pivot * 4 + k]; a[pivot * 4 + k] = t;
                    t = r[col * 4 + k]; r[col * 4 + k] = r[pivot * 4 + k]; r[pivot * 4 + k] = t;
                }
                float p = a[col * 4 + col];
                for (int k = 0; k < 4; k++)
                {
                    a[col * 4 + k] /= p;
                    r[col * 4 + k] /= p;
                }
                for (int row = 0; row < 4; row++)
                {
                    float f = a[row * 4 + col];
                    if (row == col || f == 0)
                        continue;
                    for (int k = 0; k < 4; k++)
                    {
                        a[row * 4 + k] -= f * a[col * 4 + k];
                        r[row * 4 + k] -= f * r[col * 4 + k];
                    }
                }
            }
            return FromArray(r);
        }

        private float[] ToArray()
        {
            return new float[] { M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44 };
        }

        private static Matrix FromArray(float[] r)
        {
            Matrix m;
            m.M11 = r[0]; m.M12 = r[1]; m.M13 = r[2]; m.M14 = r[3];
            m.M21 = r[4]; m.M22 = r[5]; m.M23 = r[6]; m.M24 = r[7];
            m.M31 = r[8]; m.M32 = r[9]; m.M33 = r[10]; m.M34 = r[11];
            m.M41 = r[12]; m.M42 = r[13]; m.M43 = r[14]; m.M44 = r[15];
            return m;
        }
    }
}
