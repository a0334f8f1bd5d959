/*
 * Converts points between device coordinates inside a viewport rectangle, where y grows downward,
 * and normalized device coordinates spanning -1 to 1 across that rectangle, where y grows upward.
 * Each conversion has a static form taking explicit bounds and an instance form that passes the
 * stored Bounds. Z passes through unchanged, except that 2D input gets z 0.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
    [DoNotUseOutsideAssembly]
    internal class Viewport
    {
        private System.Drawing.RectangleF bounds;

        public Viewport(System.Drawing.RectangleF bounds)

        {
            this.bounds = bounds;
        }

        public System.Drawing.RectangleF Bounds
        {
            get
            {
                return bounds;
            }
            set
            {
                bounds = value;
            }
        }

        public Point3D DeviceToNormalizedDevice(System.Drawing.PointF point)
        {
            return DeviceToNormalizedDevice(point, bounds);
        }

        public static Point3D DeviceToNormalizedDevice(System.Drawing.PointF point, System.Drawing.RectangleF viewportBounds)
        {
            // Example: bounds (0, 0, 200, 100) map point (150, 25) to x = 2*150/200 - 1 = 0.5 and
            // y = 2*(100 - 25)/100 - 1 = 0.5. A zero Width or Height divides by zero, giving
            // infinite or NaN coordinates instead of an exception.
            return new Point3D(2 * (point.X - viewportBounds.X) / viewportBounds.Width - 1,
                2 * (viewportBounds.Bottom - point.Y) / viewportBounds.Height - 1,
                0);
        }

        public Point3D DeviceToNormalizedDevice(Point3D point)
        {
            return DeviceToNormalizedDevice(point, bounds);
        }

        public static Point3D DeviceToNormalizedDevice(Point3D point, System.Drawing.RectangleF viewportBounds)
        {
            return new Point3D(2 * (point.X - viewportBounds.X) / viewportBounds.Width - 1,
                2 * (viewportBounds.Bottom - point.Y) / viewportBounds.Height - 1,
                point.Z);
        }

        public System.Drawing.PointF NormalizedDeviceToDevice(Point3D point)
        {
            return NormalizedDeviceToDevice(point, Bounds);
        }


        public static System.Drawing.PointF NormalizedDeviceToDevice(Point3D point, System.Drawing.RectangleF viewportBounds)
        {
            // Inverse of DeviceToNormalizedDevice: the example's (0.5, 0.5) gives x = 0 +
            // 200*1.5/2 = 150 and y = 100 - 100*1.5/2 = 25.
            return new System.Drawing.PointF(viewportBounds.X + viewportBounds.Width * (point.X + 1) / 2,
                (viewportBounds.Bottom - viewportBounds.Height * (point.Y + 1) / 2));
        }

        public Point3D NormalizedDeviceToDevice3D(Point3D point)
        {
            return NormalizedDeviceToDevice3D(point, Bounds);
        }


        public static Point3D NormalizedDeviceToDevice3D(Point3D point, System.Drawing.RectangleF viewportBounds)
        {
            return new Point3D(viewportBounds.X + viewportBounds.Width * (point.X + 1) / 2,
                (viewportBounds.Bottom - viewportBounds.Height * (point.Y + 1) / 2),
                point.Z);
        }
    }
}
