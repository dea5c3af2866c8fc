/*
 * Describes a look-at camera. Eye and target, with a fixed +Y up, give a left-handed view matrix.
 * Yaw, pitch and roll give a separate world rotation, and fixed lens values give the projection.
 */
using SlimDX;

namespace Lorvetro
{
    class Camera
    {
        Vector3 eye;
        Vector3 target;
        Vector3 up = Vector3.UnitY;
        float yaw, pitch, roll;
        
        /// <summary>
        /// Vertical field of view in radians, about 60 degrees.
        /// </summary>
        float fov = 1.05f;
        float aspect = 1.25f;
        float near = 0.1f;
        float far = 100f;

        public Camera()
        {
            eye = new Vector3(0, 1, -5);
            target = new Vector3(0, 1, 0);
        }

        public Camera(Vector3 e, Vector3 t) {
            eye = e; target = t;
        }

        /// <summary>
        /// The rotate vector maps X to yaw, Y to pitch and Z to roll, all in radians.
        /// </summary>
        public Camera(Vector3 e, Vector3 t, Vector3 rotate) : this(e, t)
        {
            yaw = rotate.X;
            pitch = rotate.Y;
            roll = rotate.Z;
        }

        public Vector3 Eye { get { return eye; } set { eye = value; } }
        public Vector3 Target { get { return target; } set { target = value; } }

        public Matrix View { get { return Matrix.LookAtLH(eye, target, up); } }

        public Matrix World { get { return Matrix.RotationYawPitchRoll(yaw, pitch, roll); } }

        public Matrix Projection { get { return Matrix.PerspectiveFovLH(fov, aspect, near, far); } }

        public float Yaw { set { yaw = value; } }
        public float Pitch { set { pitch = value; } }
        public float Roll { set { roll = value; } }
    }
}
