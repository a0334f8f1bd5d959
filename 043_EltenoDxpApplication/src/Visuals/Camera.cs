using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Runtime.Serialization;
using System.Security.Permissions;

using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

using Elteno.Dxp.Application.Visuals.Components3D;

namespace Elteno.Dxp.Application.Visuals
{
    /// <summary>
    /// A Camera representing the state of a view.
    /// </summary>
    /// <since>10.2.1</since>
    [Serializable]
    [ApiVersion("2.2.0")]
    //Persistence version log:
    [PersistenceVersion(4, 0)] //10.8.1
    //4.0 10.8.5: Now serializes Position, Direction, UpDirection and FieldOfView
    //3.0 10.7: Schema change
    //2.0 10.3.2: Schema change
    public sealed class Camera : DocumentNode
    {
        /// <summary>
        /// Position, Direction and UpDirection are undoable document properties, so changing them
        /// through the setters records undo steps and marks the document changed.
        /// </summary>
        private readonly UndoableProperty<Tuple3D> position;
        private readonly UndoableProperty<Tuple3D> direction;
        private readonly UndoableProperty<Tuple3D> upDirection;
        private readonly UndoableProperty<double> fieldOfView;

        internal Camera()
        {
            #region Initial Property Values

            const double defaultFieldOfView = 45d;

            #endregion // Initial Property Values

            // The default position lies on the positive Z axis at a distance derived from the
            // field of view, looking back toward the origin along Direction. With 45 degrees,
            // tan(22.5°) ≈ 0.414, so Z ≈ 0.9 / 0.414 ≈ 2.17.
            CreateProperty(PropertyNames.Position, out position, new Tuple3D(0, 0, CalculateDefaultDistance(defaultFieldOfView)));
            CreateProperty(PropertyNames.Direction, out direction, new Tuple3D(0, 0, -1));
            CreateProperty(PropertyNames.UpDirection, out upDirection, new Tuple3D(0, 1, 0));
            CreateProperty(PropertyNames.FieldOfView, out fieldOfView, defaultFieldOfView);
        }

        /// <summary>
        /// Gets or sets the position of the camera.
        /// </summary>
        /// <since>10.2.1</since>
        [ApiVersion("2.2.0")]
        public Tuple3D Position
        {
            get { return position.Value; }
            [ApiVersion("2.2.0")]
            set { position.Value = value; }
        }

        /// <summary>
        /// Gets or sets the direction the camera is pointing at.
        /// </summary>
        /// <remarks>
        /// <para>
        /// The camera direction is the cross product of the up direction and the right direction.
        /// </para>
        /// </remarks>
        /// <exception cref="ArgumentException">When assigned a zero-vector.</exception>
        /// <since>10.2.1</since>
        [ApiVersion("2.2.0")]
        public Tuple3D Direction
        {
            get { return direction.Value; }
            [ApiVersion("2.2.0")]
            set
            {
                // A zero vector has no direction to normalize, and the orbit and unproject math
                // would turn it into NaN components, so it is rejected before it reaches the
                // stored value.
                if (value.AsVector3D().Length == 0)
                    throw new ArgumentException("The direction vector must have a length greater than 0.");
                direction.Value = value;
            }
        }

        /// <summary>
        /// Gets or sets the up direction of the camera. Should be perpendicular to Direction.
        /// </summary>
        /// <exception cref="ArgumentException">When assigned a zero-vector.</exception>
        /// <since>10.2.1</since>
        [ApiVersion("2.2.0")]
        public Tuple3D UpDirection
        {
            get { return upDirection.Value; }
            [ApiVersion("2.2.0")]
            set
            {
                // The same zero-length rule as Direction applies, because the right vector in
                // GetCoordinateSystem comes from a cross product with this value.
                if (value.AsVector3D().Length == 0)
                    throw new ArgumentException("The up direction vector must have a length greater than 0.");
                upDirection.Value = value;
            }
        }

        /// <summary>
        /// Gets the field of view, in degrees, of the camera.
        /// </summary>
        /// <since>10.2.1</since>
        [ApiVersion("2.2.0")]
        public double FieldOfView
        {
            get { return fieldOfView.Value; }
        }

        /// <summary>
        /// Only intended for internal use for automation.
        /// </summary>
        /// <param name="fieldOfView"></param>
        internal void SetFieldOfView(double fieldOfView)
        {
            // This bypasses the public API, which only exposes a getter, and does no range check.
            // Changing the field of view does not move the camera, so IsDefault stops being true
            // until Reset runs with the new angle.
            this.fieldOfView.Value = fieldOfView;
        }

        /// <summary>
        /// Gets a value indicating whether the current camera settings are default.
        /// </summary>
        internal bool IsDefault
        {
            get
            {
                // This uses exact equality on doubles and floats, so any tiny drift from orbiting
                // and then orbiting back makes the camera count as non-default. UpDirection is not
                // part of the check.
                return
                    FieldOfView == 45 &&
                    Position == new Tuple3D(0, 0, CalculateDefaultDistance(FieldOfView)) &&
                    Direction == new Tuple3D(0, 0, -1);
            }
        }

        /// <summary>
        /// The camera is assumed to orbit the world origin. Rotations are applied to the position,
        /// and Direction is then recomputed to aim at the origin, so any previous off-center aim is
        /// lost.
        /// </summary>
        internal static void Orbit(double rotYDegrees, double rotXZDegrees, ref Point3D cameraPosition, ref Vector3D cameraDirection, ref Vector3D cameraUpDirection)
        {
            //up direction should be y-axis only
            cameraUpDirection = new Vector3D(0, cameraUpDirection.Y, 0);
            //project up direction based on direction (don't assume they're perpendicular)
            cameraUpDirection = Vector3D.Cross(cameraDirection, Vector3D.Cross(cameraUpDirection, cameraDirection));

            //calculate rotation matrix
            var rotY = Matrix3D.CreateRotationY(Math.PI / 180 * rotYDegrees);
            // The horizontal rotation axis is the camera's right vector, which is Direction
            // crossed with the projected up vector. If Direction is parallel to the Y axis, the
            // projected up becomes zero and this axis degenerates.
            var rotXZ = Matrix3D.CreateRotationAroundAxis(Vector3D.Cross(cameraDirection, cameraUpDirection), Math.PI / 180 * rotXZDegrees);
            var rotTotal = rotY * rotXZ;

            //rotate position
            cameraPosition = rotTotal.Transform(cameraPosition);

            //calculate and rotate directions
            cameraDirection = Point3D.Origin - cameraPosition;
            // If the position has reached the origin, this vector has zero length, and normalizing
            // it gives NaN components.
            cameraDirection.Normalize();
            cameraUpDirection = rotTotal.Transform(cameraUpDirection);
            //force the up-direction to be constrained to the plane by being perpendicular to y-axis
            cameraUpDirection.X = 0;
            // Keeping only the Y component stops the camera from rolling. If the up vector ends up
            // with a Y of zero, normalizing it yields NaN.
            cameraUpDirection.Z = 0;
            cameraUpDirection.Normalize();
        }
        
        /// <summary>
        /// All of the math runs on local copies first, so a single transaction writes the three
        /// properties together.
        /// </summary>
        internal void Orbit(Guid stickyCommandGuid, double rotYDegrees, double rotXZDegrees)
        {
            var cameraPosition = Position.AsPoint3D();
            var cameraDirection = Direction.AsVector3D();
            var cameraUpDirection = UpDirection.AsVector3D();

            Orbit(rotYDegrees, rotXZDegrees, ref cameraPosition, ref cameraDirection, ref cameraUpDirection);

            // Using a sticky transaction with the same guid merges repeated calls during one drag
            // into a single undo step.
            Transactions.ExecuteStickyTransaction(stickyCommandGuid, delegate
            {
                Position = new Tuple3D(cameraPosition);
                Direction = new Tuple3D(cameraDirection);
                UpDirection = new Tuple3D(cameraUpDirection);
            });
        }

        /// <param name="step">How far to move camera along its direction vector</param>
        internal static void Dolly(double step, ref Point3D cameraPosition)
        {
            // Dolly moves the camera toward the origin, which it is assumed to look at, rather
            // than along the stored Direction.
            var direction = Point3D.Origin - cameraPosition;
            direction.Normalize();

            var newDist = (cameraPosition - Point3D.Origin).Length - step;
            // The distance from the origin is clamped to 0.01–20, so a positive step can never
            // pass through the origin. For example, at distance 2.17 a step of 5 stops at 0.01.
            Range range = new Range(0.01f, 20.0f);
            newDist = range.Clamp(newDist);
            cameraPosition = Point3D.Origin - direction * (float)newDist;
        }

        internal void Dolly(Guid stickyCommandGuid, double step)
        {
            var currentPosition = Position.AsPoint3D();
            Dolly(step, ref currentPosition);

            Transactions.ExecuteStickyTransaction(stickyCommandGuid, delegate
            {
                Position = new Tuple3D(currentPosition);
            });
        }

        /// <summary>
        /// Resets the camera of the view to its default state.
        /// </summary>
        /// <since>10.2.1</since>
        [ApiVersion("2.2.0")]
        public void Reset()
        {
            // Reset uses the current field of view, which may have been changed by SetFieldOfView,
            // rather than the 45-degree default. It runs in one plain transaction, so it becomes a
            // single undo step.
            Transactions.ExecuteTransaction(delegate
            {
                Position = new Tuple3D(0, 0, CalculateDefaultDistance(FieldOfView));
                Direction = new Tuple3D(0, 0, -1);
                UpDirection = new Tuple3D(0, 1, 0);
            });
        }

        private static float CalculateDefaultDistance(double fieldOfView)
        {
            // This is the distance at which half the vertical view spans 0.9 world units:
            // tan(fov/2) × distance = 0.9. For example, at 90 degrees the distance is 0.9.
            return (float)(0.9f / Math.Tan(Math.PI * fieldOfView / 180 / 2));
        }

        /// <summary>
        /// Converts the specified a point in viewport coordinates to a point in world coordinates.
        /// </summary>
        /// <param name="position">The point in viewport coordinates.</param>
        /// <param name="distanceToPlane">The distance from the camera position to the plane in world coordinates where the point should reside.</param>
        /// <param name="viewport">The viewport within which to to the projection.</param>
        /// <returns>The position in world coordinates.</returns>
        [DoNotUseOutsideAssembly]
        internal Point3D Unproject(PointF position, float distanceToPlane, RectangleF viewport)
        {
            var normalizedDevice = Viewport.DeviceToNormalizedDevice(position, viewport);
            // The aspect ratio is width divided by height, so a viewport with zero height gives
            // infinity or NaN.
            return Unproject(normalizedDevice.X, normalizedDevice.Y, viewport.Width / viewport.Height, distanceToPlane, (float)(FieldOfView * Math.PI / 180), Position.AsPoint3D(), Direction.AsVector3D(), UpDirection.AsVector3D());
        }

        [DoNotUseOutsideAssembly]
        internal static Point3D Unproject(float xNormalizedDevice, float yNormalizedDevice, float aspectRatio, float distanceToPlane, float fieldOfViewYRadians, Point3D cameraPosition, Vector3D cameraDirection, Vector3D cameraUpDirection)
        {
            Vector3D front;
            Vector3D up;
            Vector3D right;

            GetCoordinateSystem(cameraDirection, cameraUpDirection, out front, out up, out right);

            // This is half the height of the view plane at the given distance, and device
            // coordinates run from −1 to 1 across it. At 45 degrees and distance 2, it is about
            // 0.83.
            var verticalPlaneDimension = (float)(Math.Tan(fieldOfViewYRadians / 2) * distanceToPlane);
            var yTranslation = (float)(yNormalizedDevice * verticalPlaneDimension);
            // Horizontal extent is scaled by the aspect ratio because the field of view is
            // vertical.
            var xTranslation = (float)(xNormalizedDevice * verticalPlaneDimension * aspectRatio);

            return cameraPosition + front * distanceToPlane + yTranslation * up + xTranslation * right;
        }

        [DoNotUseOutsideAssembly]
        internal void GetCoordinateSystem(out Vector3D front, out Vector3D up, out Vector3D right)
        {
            GetCoordinateSystem(Direction.AsVector3D(), UpDirection.AsVector3D(), out front, out up, out right);
        }

        [DoNotUseOutsideAssembly]
        internal static void GetCoordinateSystem(Vector3D cameraDirection, Vector3D cameraUpDirection, out Vector3D front, out Vector3D up, out Vector3D right)
        {
            front = cameraDirection;
            front.Normalize();
            // The stored up vector need not be perpendicular to Direction, so the basis is rebuilt
            // as right = front × up, then up = right × front. This gives an orthonormal set as
            // long as the two inputs are not parallel.
            right = Vector3D.Cross(front, cameraUpDirection);
            right.Normalize();
            up = Vector3D.Cross(right, front);
            up.Normalize();
        }

        #region ISerializable Members

        #region Constructor

        [EditorBrowsable(EditorBrowsableState.Never)]
        private Camera(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // These names must match the ones written in GetObjectData, or saved documents will
            // not load.
            DeserializeProperty(info, context, PropertyNames.Position, out position);
            DeserializeProperty(info, context, PropertyNames.Direction, out direction);
            DeserializeProperty(info, context, PropertyNames.UpDirection, out upDirection);
            DeserializeProperty(info, context, PropertyNames.FieldOfView, out fieldOfView);
        }

        #endregion

        [EditorBrowsable(EditorBrowsableState.Never), SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);

            #region Gather Local Serializeable State

            SerializeProperty(info, context, position);
            SerializeProperty(info, context, direction);
            SerializeProperty(info, context, upDirection);
            SerializeProperty(info, context, fieldOfView);

            #endregion // Gather Local Serializeable State
        }

        #endregion

        #region Property Names

        /// <summary>
        /// Defines the set of all valid property names for the <see cref="Camera"/> type.
        /// </summary>
        // Strictly speaking, the PropertyNames class should have been declared public sealed because all of the children
        // (and descendents) of DocumentNode have made this choice. However, now that this decision has been made, changing
        // the existing descendents to be public sealed would break backward compatibility. We have thus decided to leave
        // the rest of of the existing nodes as they are and rather never make any new ones either public or open.
        [ApiVersion("2.2.0")]
        public new abstract class PropertyNames : DocumentNode.PropertyNames
        {
            /// <summary>
            /// Protected construction only
            /// </summary>
            protected PropertyNames()
            {
            }

            /// <summary>
            /// The name of the <see cref="Position"/> property of the <see cref="Camera"/> type.
            /// </summary>
            [ApiVersion("2.2.0")]
            public static readonly PropertyName Position = CreatePropertyName("Position");

            /// <summary>
            /// The name of the <see cref="Direction"/> property of the <see cref="Camera"/> type.
            /// </summary>
            [ApiVersion("2.2.0")]
            public static readonly PropertyName Direction = CreatePropertyName("Direction");

            /// <summary>
            /// The name of the <see cref="UpDirection"/> property of the <see cref="Camera"/> type.
            /// </summary>
            [ApiVersion("2.2.0")]
            public static readonly PropertyName UpDirection = CreatePropertyName("UpDirection");

            /// <summary>
            /// The name of the <see cref="FieldOfView"/> property of the <see cref="Camera"/> type.
            /// </summary>
            internal static readonly PropertyName FieldOfView = CreatePropertyName("FieldOfView");
        }

        #endregion // Property Names
    }
}
