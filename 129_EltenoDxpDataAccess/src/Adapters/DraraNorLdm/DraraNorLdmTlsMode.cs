namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm {
	/// <summary>
	/// Whether the DraraNor connection uses TLS.
	/// </summary>
	internal enum DraraNorLdmTlsMode {
		Disable,
		Enable
	}
}
