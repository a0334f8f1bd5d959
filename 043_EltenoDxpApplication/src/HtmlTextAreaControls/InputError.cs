/*
 * Pairs a rejected input value with a message. It is serialized through ISerializable under the
 * keys Value and Message.
 */
using System;
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.HtmlTextAreaControls {
	[Serializable]
	[PersistenceVersion(6, 0)]
	[DoNotUseOutsideAssembly]
	internal struct InputError : ISerializable {
		private readonly string value;
		private readonly string message;

		public InputError(string value, string message) {
			this.value = value;
			this.message = message;
		}

		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context) {
			info.AddValue("Value", this.value);
			info.AddValue("Message", this.message);
		}

		#endregion

		/// <summary>
		/// Reads the two keys written by GetObjectData.
		/// </summary>
		private InputError(SerializationInfo info, StreamingContext context) {
			this.value = info.GetString("Value");
			this.message = info.GetString("Message");
		}

		/// <summary>
		/// This is the default struct with both fields null, for which HasError is false.
		/// </summary>
		public static InputError NoError {
			get { return new InputError(); }
		}

		public string Value {
			get { return this.value; }
		}

		public string Message {
			get { return this.message; }
		}

		/// <summary>
		/// True when either the value or the message is non-empty; both null or empty means no
		/// error.
		/// </summary>
		public bool HasError {
			get { return !string.IsNullOrEmpty(this.value) || !string.IsNullOrEmpty(this.message); }
		}
	}
}
