namespace Elteno.Dxp.Data.Adapters.ClouderaHive {
	/// <summary>
	/// This enumeration is used to determine which type of Thrift transport we are using.
	/// </summary>
	enum ThriftTransportType {
		/// <summary>
		/// Thrift is using the 'binary' protocol. This is the default.
		/// </summary>
		Binary,
		/// <summary>
		/// Sasl and Http select the other Thrift transports that the server can be set to.
		/// </summary>
		Sasl,
		Http
	};

}
