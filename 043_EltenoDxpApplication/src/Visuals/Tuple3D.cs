using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components3D;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals {
	/// <summary>
	/// Represents a three dimensional point.
	/// </summary>
	[Serializable]
	[PersistenceVersion(4, 0)]
	[ApiVersion("2.2.0")]
	public struct Tuple3D : ISerializable {
		private readonly double x;
		private readonly double y;
		private readonly double z;

		/// <summary>
		/// Initializes a new instance of this class.
		/// </summary>
		[ApiVersion("2.2.0")]
		public Tuple3D(double x, double y, double z) {
			this.x = x;
			this.y = y;
			this.z = z;
		}

		internal Tuple3D(Point3D point) {
			this.x = point.X;
			this.y = point.Y;
			this.z = point.Z;
		}

		internal Tuple3D(Vector3D vector) {
			this.x = vector.X;
			this.y = vector.Y;
			this.z = vector.Z;
		}

		/// <summary>
		/// Gets the x value of this instance.
		/// </summary>
		public double X {
			[ApiVersion("2.2.0")]
			get {
				return this.x;
			}
		}
		/// <summary>
		/// Gets the y value of this instance.
		/// </summary>
		public double Y {
			[ApiVersion("2.2.0")]
			get {
				return this.y;
			}
		}
		/// <summary>
		/// Gets the z value of this instance.
		/// </summary>
		public double Z {
			[ApiVersion("2.2.0")]
			get {
				return this.z;
			}
		}

		/// <summary>
		/// Tests whether two Tuple3D instances have the same values
		/// </summary>
		[ApiVersion("2.2.0")]
		public static bool operator ==(Tuple3D tuple1, Tuple3D tuple2) {
			// This uses exact double comparison, so NaN components never compare equal, not even
			// to themselves.
			return tuple1.x == tuple2.x && tuple1.y == tuple2.y && tuple1.z == tuple2.z;
		}

		/// <summary>
		/// Tests whether two Tuple3D instances have different values
		/// </summary>
		[ApiVersion("2.2.0")]
		public static bool operator !=(Tuple3D tuple1, Tuple3D tuple2) {
			return !(tuple1 == tuple2);
		}

		/// <summary>
		/// (see <see cref="Object.Equals"/>)
		/// </summary>
		public override bool Equals(object obj) {
			return obj != null && obj is Tuple3D && this == (Tuple3D) obj;
		}

		/// <summary>
		/// (see <see cref="Object.GetHashCode"/>)
		/// </summary>
		public override int GetHashCode() {
			// This mixes all three components with a factor of 37. It is consistent with ==,
			// except for NaN and for 0.0 versus -0.0.
			return (((unchecked(23 * 37) + this.x.GetHashCode()) * 37 + this.y.GetHashCode()) * 37 + this.z.GetHashCode());
		}

		/// <summary>
		/// (see <see cref="Object.ToString"/>)
		/// </summary>
		public override string ToString() {
			return Localization.FormatInvariant("[{0}, {1}, {2}]", this.x, this.y, this.z);
		}

		internal Vector3D AsVector3D() {
			// Narrowing to float can lose precision, so converting there and back need not
			// round-trip.
			return new Vector3D((float)this.x, (float)this.y, (float)this.z);
		}

		internal Point3D AsPoint3D() {
			return new Point3D((float)this.x, (float)this.y, (float)this.z);
		}

		[ApiVersion("2.2.0")]
		void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context) {
			// These key names must match the deserialization constructor below, or saved documents
			// will not load.
			info.AddValue("X", this.x);
			info.AddValue("Y", this.y);
			info.AddValue("Z", this.z);
		}

		private Tuple3D(SerializationInfo info, StreamingContext context) {
			this.x = info.GetDouble("X");
			this.y = info.GetDouble("Y");
			this.z = info.GetDouble("Z");
		}
	}
}
