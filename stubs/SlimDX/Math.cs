// Stand-in for SlimDX's math (SlimDX is not served and needs Windows): only the members that
// Lorvetro calls, doing the real math with Direct3D's conventions (row vectors, left-handed).
// System.Numerics does the work where it can.
using System;
using System.Numerics;
using System.Runtime.InteropServices;

namespace SlimDX
{
    public struct Vector2
    {
        public float X, Y;

        public Vector2(float x, float y) { X = x; Y = y; }
    }

    public struct Vector3
    {
        public float X, Y, Z;

        public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

        public static Vector3 UnitY { get { return new Vector3(0, 1, 0); } }

        internal System.Numerics.Vector3 N { get { return new System.Numerics.Vector3(X, Y, Z); } }
    }

    public struct Vector4
    {
        public float X, Y, Z, W;

        public Vector4(float value) : this(value, value, value, value) { }

        public Vector4(float x, float y, float z, float w) { X = x; Y = y; Z = z; W = w; }

        public static Vector4 operator +(Vector4 a, Vector4 b)
        {
            return new Vector4(a.X + b.X, a.Y + b.Y, a.Z + b.Z, a.W + b.W);
        }

        public static Vector4 operator *(Vector4 v, float s)
        {
            return new Vector4(v.X * s, v.Y * s, v.Z * s, v.W * s);
        }
    }

    public struct Color4
    {
        public float Alpha, Red, Green, Blue;

        public Color4(float alpha, float red, float green, float blue) { Alpha = alpha; Red = red; Green = green; Blue = blue; }
    }

    public struct Rational
    {
        public int Numerator, Denominator;

        public Rational(int numerator, int denominator) { Numerator = numerator; Denominator = denominator; }
    }

    /// <summary>
    /// 16 floats in row order, so that it marshals as 64 bytes into a constant buffer.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct Matrix
    {
        public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

        public static Matrix Identity { get { return From(Matrix4x4.Identity); } }

        public static Matrix operator *(Matrix a, Matrix b) { return From(a.N * b.N); }

        public static Matrix RotationX(float angle) { return From(Matrix4x4.CreateRotationX(angle)); }
        public static Matrix RotationY(float angle) { return From(Matrix4x4.CreateRotationY(angle)); }
        public static Matrix RotationZ(float angle) { return From(Matrix4x4.CreateRotationZ(angle)); }

        public static Matrix Translation(float x, float y, float z) { return From(Matrix4x4.CreateTranslation(x, y, z)); }

        public static Matrix Scaling(float x, float y, float z) { return From(Matrix4x4.CreateScale(x, y, z)); }

        public static Matrix RotationYawPitchRoll(float yaw, float pitch, float roll)
        {
            return From(Matrix4x4.CreateFromYawPitchRoll(yaw, pitch, roll));
        }

        /// <summary>
        /// The right-handed projection with its z row negated, so depth grows along +z.
        /// </summary>
        public static Matrix PerspectiveFovLH(float fov, float aspect, float znear, float zfar)
        {
            // System.Numerics throws ArgumentOutOfRangeException when fov is not between 0 and pi,
            // when a plane distance is not positive, or when znear is not below zfar; SlimDX does
            // not check these values.
            return From(Matrix4x4.CreateScale(1, 1, -1) * Matrix4x4.CreatePerspectiveFieldOfView(fov, aspect, znear, zfar));
        }

        /// <summary>
        /// The right-handed view towards the target mirrored through the eye looks along
        /// target - eye with the left-handed axes.
        /// </summary>
        public static Matrix LookAtLH(Vector3 eye, Vector3 target, Vector3 up)
        {
            return From(Matrix4x4.CreateLookAt(eye.N, 2 * eye.N - target.N, up.N));
        }

        public void Invert()
        {
            Matrix4x4 inverse;
            Matrix4x4.Invert(N, out inverse);
            this = From(inverse);
        }

        public Vector4 get_Rows(int row)
        {
            switch (row)
            {
                case 0: return new Vector4(M11, M12, M13, M14);
                case 1: return new Vector4(M21, M22, M23, M24);
                case 2: return new Vector4(M31, M32, M33, M34);
                case 3: return new Vector4(M41, M42, M43, M44);
            }
            throw new ArgumentOutOfRangeException("row");
        }

        public void set_Rows(int row, Vector4 value)
        {
            switch (row)
            {
                case 0: M11 = value.X; M12 = value.Y; M13 = value.Z; M14 = value.W; break;
                case 1: M21 = value.X; M22 = value.Y; M23 = value.Z; M24 = value.W; break;
                case 2: M31 = value.X; M32 = value.Y; M33 = value.Z; M34 = value.W; break;
                case 3: M41 = value.X; M42 = value.Y; M43 = value.Z; M44 = value.W; break;
                default: throw new ArgumentOutOfRangeException("row");
            }
        }

        Matrix4x4 N
        {
            get { return new Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44); }
        }

        static Matrix From(Matrix4x4 m)
        {
            return new Matrix
            {
                M11 = m.M11, M12 = m.M12, M13 = m.M13, M14 = m.M14,
                M21 = m.M21, M22 = m.M22, M23 = m.M23, M24 = m.M24,
                M31 = m.M31, M32 = m.M32, M33 = m.M33, M34 = m.M34,
                M41 = m.M41, M42 = m.M42, M43 = m.M43, M44 = m.M44,
            };
        }
    }

    /// <summary>
    /// Holds a copy of the bytes it is given or written.
    /// </summary>
    public class DataStream : IDisposable
    {
        internal readonly byte[] Data;

        public long Position { get; set; }

        public DataStream(long sizeInBytes, bool canRead, bool canWrite)
        {
            Data = new byte[sizeInBytes];
        }

        public DataStream(Array userBuffer, bool canRead, bool canWrite)
        {
            Data = new byte[userBuffer.Length * Marshal.SizeOf(userBuffer.GetType().GetElementType())];
            GCHandle pin = GCHandle.Alloc(userBuffer, GCHandleType.Pinned);
            Marshal.Copy(pin.AddrOfPinnedObject(), Data, 0, Data.Length);
            pin.Free();
        }

        public void Write<T>(T value) where T : struct
        {
            GCHandle pin = GCHandle.Alloc(Data, GCHandleType.Pinned);
            Marshal.StructureToPtr(value, pin.AddrOfPinnedObject() + (int)Position, false);
            pin.Free();
            Position += Marshal.SizeOf(typeof(T));
        }

        public void Dispose() { }
    }

    /// <summary>
    /// Base of the Direct3D objects; there is nothing to release.
    /// </summary>
    public class ComObject : IDisposable
    {
        /// <summary>
        /// Releases nothing, while SlimDX releases the underlying COM object here.
        /// </summary>
        public void Dispose() { }
    }
}
