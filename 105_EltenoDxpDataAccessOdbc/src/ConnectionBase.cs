/*
 * Holds the connection handle and info provider shared by every connection level. Function-support
 * checks go to the handle and info lookups go to the provider. Both explicit Dispose and the
 * finalizer dispose ConnectionHandle. Dispose then suppresses finalization, so an object that was
 * disposed is not finalized later. The nested generic visitor lets Accept hand a concrete
 * connection type to a visitor.
 */
using System;
using Elteno.Dxp.Data.Access.Odbc.Info;

namespace Elteno.Dxp.Data.Access.Odbc
{
	internal abstract partial class ConnectionBase : IFunctionSupportProvider, IDisposable
	{
		abstract internal void Accept(IVisitor visitor);
		
		internal ConnectionBase(Connection connectionHandle, IInfoProvider infoProvider)
		{
			ConnectionHandle = connectionHandle;
			InfoProvider = infoProvider;
		}

		~ConnectionBase()
		{
			Dispose(false);
		}

		internal IOdbcDriverManager OdbcDriverManager => ConnectionHandle.DriverManager;

		internal Connection.Attributes Attributes => ConnectionHandle.ConnectionAttributes;

		protected internal IInfoProvider InfoProvider { get; }

		protected Connection ConnectionHandle { get; }

		public bool GetSupportsFunction(FunctionId functionId)
		{
			return ConnectionHandle.GetSupportsFunction(functionId);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		internal bool SupportsGetInfo()
		{
			return ConnectionHandle.SupportsGetInfo();
		}

		internal bool SupportsGetTypeInfo()
		{
			return ConnectionHandle.SupportsGetTypeInfo();
		}

		internal bool SupportsCatalogTables()
		{
			return ConnectionHandle.SupportsCatalogTables();
		}

		internal Optional<CorrelationNameSupport> SupportsCorrelationName()
		{
			return ConnectionHandle.SupportsCorrelationName();
		}

		protected internal Optional<string> GetInfoString(InfoType infoType)
		{
			return InfoProvider.GetInfoString(infoType);
		}

		protected internal Optional<bool> GetInfoBool(InfoType infoType)
		{
			return InfoProvider.GetInfoBool(infoType);
		}

		protected internal Optional<int> GetInfoInt(InfoType infoType)
		{
			return InfoProvider.GetInfoInt(infoType);
		}

		/// <summary>
		/// The disposing flag is not consulted: both Dispose and the finalizer release
		/// ConnectionHandle here, so an override must keep calling this.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			ConnectionHandle.Dispose();
		}

		internal interface IVisitor<in TConnection> : ConnectionBase.IVisitor where TConnection : ConnectionBase
		{
			void Visit(TConnection connection);
		}
	}
}
