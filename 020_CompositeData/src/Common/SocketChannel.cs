/*
 * Wraps one IPv4 TCP socket as a blocking byte channel, with TLS on top when the TLS constructor
 * is used. A caller builds the channel, calls connect, and then moves data with read and write.
 * Those two methods copy between the connection's stream and a ByteBuffer's backing array and
 * advance the buffer's position. connect picks the stream: a plain NetworkStream, or an SslStream
 * authenticated against the host name, whose certificate checks run in validateServerCertificate.
 * close, which the finalizer also calls, closes the socket itself.
 */
using System;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Composite.Data.Common;

namespace Composite.Data.Common
{
	using System.IO;

	using Composite.Data;

	internal class SocketChannel : ADONetMessageKeys
	{
		/// <summary>
		/// One bundle is loaded for the type and shared by every instance for exception text.
		/// </summary>
		private static readonly ADONetMessages rb = ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");
		/// <summary>
		/// Set only by connect and null before then, so read and write need a successful connect
		/// first.
		/// </summary>
		private Stream iostream;
		protected Socket sock;
		/// <summary>
		/// Recorded by connect and used both as the TLS target name and in the host-name mismatch
		/// message.
		/// </summary>
		protected string host;
		protected int port;

		/// <summary>
		/// Only the TLS constructor sets this, and it makes connect build an SslStream instead of a
		/// plain NetworkStream.
		/// </summary>
		private readonly bool isSSL = false;
		private readonly X509Certificate2Collection clientCerts;
		private readonly bool isValidateRemoteCert;
		private readonly bool isValidateRemoteHost;
		/// <summary>
		/// Read through ToString in createSslStream; any value other than the three recognised
		/// strings selects TLS 1.2.
		/// </summary>
		private readonly object tlsVersion;

		internal SocketChannel()
		{
			sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
		}

		/// <summary>
		/// Holds the TLS settings until connect: clientCerts goes to AuthenticateAsClient, and the
		/// two flags decide which checks in validateServerCertificate throw.
		/// </summary>
		internal SocketChannel(X509Certificate2Collection clientCerts, bool isValidateRemoteCert, bool isValidateRemoteHost, object tlsVersion)
		{
			sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			isSSL = true;
			this.clientCerts = clientCerts;
			this.isValidateRemoteCert = isValidateRemoteCert;
			this.isValidateRemoteHost = isValidateRemoteHost;
			this.tlsVersion = tlsVersion;
		}

		/// <summary>
		/// Closes the socket when the object is collected; close swallows errors, so the finalizer
		/// does not throw from there.
		/// </summary>
		~SocketChannel()
		{
			close();
		}

		protected ADONetMessages Messages
		{
			get
			{
				return rb;
			}
		}

		internal string Host
		{
			get
			{
				return host;
			}
		}

		internal int Port
		{
			get
			{
				return port;
			}
		}

		internal bool Connected
		{
			get
			{
				return sock.Connected;
			}
		}


		internal Socket Socket
		{
			get
			{
				return sock;
			}
		}

		/// <summary>
		/// Closes the socket, not iostream; both stream kinds wrap a NetworkStream built with
		/// ownsSocket false. Any exception from Close is discarded.
		/// </summary>
		public void close()
		{
			try
			{
				sock.Close();
			}
			catch (Exception)
			{
			}
		}

		public bool isConnected()
		{
			return sock.Connected;
		}

		public void setKeepAlive(bool value)
		{
			sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, value);
		}

		/// <summary>
		/// Certificate callback for the SslStream. It returns true at once when there are no policy
		/// errors. Otherwise each error category throws an AuthenticationException when its flag
		/// asks for that check and is let through when it doesn't, and the method then accepts.
		/// Anything thrown here surfaces from AuthenticateAsClient and is wrapped again in
		/// createSslStream.
		/// </summary>
		private bool validateServerCertificate(object sender, X509Certificate certificate, X509Chain chain, SslPolicyErrors sslPolicyErrors)
		{
			if (sslPolicyErrors == SslPolicyErrors.None)
				return true;

			X509Certificate2 server = new X509Certificate2(certificate);

			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNotAvailable) == SslPolicyErrors.RemoteCertificateNotAvailable)
			{
				if (isValidateRemoteCert)
					throw new AuthenticationException(Messages.msg(ADONetMessageKeysFields.RemoteCertificateNotAvailable));
			}

			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateChainErrors) == SslPolicyErrors.RemoteCertificateChainErrors)
			{
				// Chain problems are examined only when a chain with a status list exists and
				// certificate validation is on; the first status that is not NoError throws.
				if (chain != null && chain.ChainStatus != null && isValidateRemoteCert)
				{
					foreach (X509ChainStatus status in chain.ChainStatus)
					{
						// A self-signed certificate (subject equal to issuer) with an untrusted
						// root gets its own message; this test comes first, so that status never
						// reaches the generic chain error below.
						if ((server.Subject == server.Issuer) && (status.Status == X509ChainStatusFlags.UntrustedRoot))
							throw new AuthenticationException(Messages.msg(ADONetMessageKeysFields.InstallSelfSignedCertificate, server.Subject));
						if (status.Status != X509ChainStatusFlags.NoError)
							throw new AuthenticationException(Messages.msg(ADONetMessageKeysFields.InvalidCertChain, server.Subject));
					}
				}
			}

			if ((sslPolicyErrors & SslPolicyErrors.RemoteCertificateNameMismatch) == SslPolicyErrors.RemoteCertificateNameMismatch)
			{
				// The message carries the certificate's simple name and the host given to connect.
				if (isValidateRemoteHost)
					throw new AuthenticationException(Messages.msg(ADONetMessageKeysFields.InvalidHostName, server.GetNameInfo(X509NameType.SimpleName, false), host));

			}

			return true;
		}

		/// <summary>
		/// Maps tlsVersion to a protocol. The string is trimmed and compared case-insensitively, so
		/// " tlsv1.1 " gives Tls11; null or any unmatched text gives Tls12.
		/// </summary>
		private SslStream createSslStream()
		{
			SslProtocols tls;
			if (tlsVersion == null)
				tls = SslProtocols.Tls12;
			else
			{
				string tlsVer = tlsVersion.ToString().Trim();
				if (String.Compare(tlsVer, "TLSv1.2", true) == 0)
					tls = SslProtocols.Tls12;
				else if (String.Compare(tlsVer, "TLSv1.1", true) == 0)
					tls = SslProtocols.Tls11;
				else if (String.Compare(tlsVer, "TLSv1", true) == 0)
					tls = SslProtocols.Tls;
				else
					tls = SslProtocols.Tls12;
			}

			// The inner NetworkStream does not own the socket. The host from connect is the target
			// name that the name-mismatch check compares against.
			SslStream stream = new SslStream(new NetworkStream(sock, false), false,
											 new RemoteCertificateValidationCallback(validateServerCertificate), null);
			try
			{
				// Certificate revocation is not checked (last argument false). Any failure,
				// including exceptions thrown by validateServerCertificate, becomes an
				// AuthFailedForSslConnection AuthenticationException with the original as its
				// inner exception.
				stream.AuthenticateAsClient(host, clientCerts, tls, false);
				return stream;

			}
			catch (Exception e)
			{
				throw new AuthenticationException(Messages.msg(ADONetMessageKeysFields.AuthFailedForSslConnection), e);
			}

		}

		/// <summary>
		/// Returns at once if the socket is already connected, leaving host, port and iostream as
		/// they were. Otherwise it forces blocking mode, turns off Nagle batching and lingering,
		/// and then connects.
		/// </summary>
		public virtual void connect(string hostName, int portNumber)
		{
			if (sock.Connected)
				return;
			try
			{
				host = hostName;
				port = portNumber;
				if (!sock.Blocking)
					sock.Blocking = true;
				sock.NoDelay = true;
				sock.LingerState = new LingerOption(false, 0);
				// Only the first IPv4 address from DNS is tried; if that Connect throws, the catch
				// below reports it. If DNS returns no IPv4 address, nothing connects and the next
				// check throws.
				foreach (var ip in Dns.GetHostAddresses(hostName))
				{
					if (ip.AddressFamily == AddressFamily.InterNetwork)
					{
						sock.Connect(new IPEndPoint(ip, portNumber));
						break;
					}
				}
				if (!sock.Connected)
					throw new Exception("Unable to connect to " + hostName + ":" + portNumber);
				// The TLS handshake runs here, inside connect, so when connect returns without
				// throwing the stream is ready for read and write.
				if (isSSL)
					iostream = createSslStream();
				else
					iostream = new NetworkStream(sock, false);

			}
			catch (Exception e)
			{
				// Every failure reaches the caller as an IOException with the original as its
				// inner exception: DNS, socket, TLS or the not-connected case.
				throw new IOException(e.Message, e);
			}
		}

		private async Task<Int32> readAsync(Byte[] array, Int32 offset, Int32 length)
		{
			return await iostream.ReadAsync(array, offset, length).ConfigureAwait(false);
		}

		/// <summary>
		/// Reads at most limit minus position bytes into dst's backing array, starting at index
		/// position, and blocks on the async read. It returns the count and advances position by
		/// it. For example, position 10 and limit 100 ask for up to 90 bytes, and a read of 40
		/// moves position to 50.
		/// </summary>
		public virtual int read(ByteBuffer dst)
		{
			int p = dst.position();
			int lim = dst.limit();
			// A full buffer throws, so a zero-length read is never issued and a 0 from the stream
			// can stand for end of stream.
			if ((lim - p) <= 0)
				throw new System.IO.IOException("Byte buffer is full");
			byte[] array = dst.array();
			Int32 n = 0;
			try
			{
				n = readAsync(array, p, lim - p).GetAwaiter().GetResult();
			}
			catch (ThreadInterruptedException)
			{
			}
			catch (Exception e)
			{
				throw new System.IO.IOException(e.Message, e);
			}
			// -1 is returned without moving position.
			if (n == 0)
				return -1;
			dst.position(dst.position() + n);
			return n;
		}

		private async Task writeAsync(byte[] array, int offset, int length)
		{
			await iostream.WriteAsync(array, offset, length).ConfigureAwait(false);
		}

		/// <summary>
		/// Writes every byte from position to limit in one call, flushes, then moves position to
		/// limit and returns the count. For example, position 4 and limit 20 write 16 bytes and
		/// leave position at 20.
		/// </summary>
		public virtual int write(ByteBuffer src)
		{
			int p = src.position();
			int lim = src.limit();
			if ((lim - p) <= 0)
				throw new System.IO.IOException("Byte buffer is empty");
			byte[] array = src.array();
			int n = 0;
			try
			{
				writeAsync(array, p, lim - p).GetAwaiter().GetResult();
				// If the write or the flush throws, position is left unchanged and the caller gets
				// an IOException.
				iostream.Flush();
				n = (lim - p);
			}
			catch (Exception e)
			{
				throw new System.IO.IOException(e.Message, e);
			}
			src.position(src.position() + n);
			return n;
		}
	}
}
