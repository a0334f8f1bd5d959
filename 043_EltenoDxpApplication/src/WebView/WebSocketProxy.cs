/*
 * Wraps one connection registered on a WebSocketServer. The constructor registers two private
 * callbacks and keeps the URI it gets back, and that URI identifies the connection for Send and
 * Dispose. Once a client completes the handshake for that URI, the server calls
 * OnConnectionEstablished, which sets Connected and raises ConnectionEstablished. Each complete
 * text message then arrives through OnMessageRecieved and is raised again as MessageRecieved. The
 * static helpers build a string payload of five fields separated by U+001F, in this order: type,
 * bundle JSON, data, ack id and websocket id.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Represents a WebSocket connection
	/// </summary>
	internal sealed class WebSocketProxy : IDisposable
	{
		/// <summary>
		/// Shared with other proxies; this class uses it only to register, send and unregister by
		/// url.
		/// </summary>
		private readonly WebSocketServer server;
		private readonly Uri url;
		/// <summary>
		/// Volatile because a socket callback thread sets it while other threads read it through
		/// Connected.
		/// </summary>
		private volatile bool connectionEstablished;
		/// <summary>
		/// Makes a second Dispose a no-op and makes Send return false after disposal.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Sets up a WebSocket connection identified by a unique URI.
		/// </summary>
		/// <param name="server"></param>
		public WebSocketProxy(WebSocketServer server)
		{
			Robustness.ValidateArgumentNotNull("server", server);

			this.server = server;
			// Register blocks until the server has bound its listening socket, and throws if the
			// server was disposed first, so construction can fail. The returned URI ends in a new
			// GUID that the client's handshake must request.
			this.url = server.Register(OnMessageRecieved, OnConnectionEstablished);
		}

		/// <summary>
		/// The URI that identifies the WebSocket connection
		/// </summary>
		public Uri Url
		{
			get { return url; }
		}

		/// <summary>
		/// Fires when a message has been recieved on the WebSocket connection.
		/// </summary>
		public event EventHandler<string> MessageRecieved;

		/// <summary>
		/// True if the WebSocket connection has been established.
		/// If the connection is not yet considered an established connection, all send
		/// attempts through this WebSocket connection will yield false.
		/// </summary>
		public bool Connected
		{
			get
			{
				return this.connectionEstablished;
			}
		}

		/// <summary>
		/// Event fired when a WebSocket connection has been established.
		/// In the HTML proxy this event shall fire when a WebSocket embedded on a HTML page
		/// has established a connection and replaced the pages location identifier using
		/// the window.history.replace JavaScript function.
		///
		/// It will thus not fire for WebSocket connections that produce long running connections
		/// through websites that may follow redirects, consequently generating many WebSocket
		/// connections in sequence.
		/// </summary>
		public event Action ConnectionEstablished;

		/// <summary>
		/// Appends a payload to a writer, preventing the need of allocating strings and to append many small strings.
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="type"></param>
		/// <param name="bundle"></param>
		/// <param name="data"></param>
		/// <param name="ackId"></param>
		/// <param name="websocketId"></param>
		public static void AppendPayload(TextWriter writer, string type, JsonBundle bundle, IReadResult data, long ackId, long websocketId)
		{
			writer.Write(type);
			// U+001F separates the fields, so a receiver can split the payload into exactly five
			// parts only if no value written between separators contains it.
			writer.Write('\u001f');
			if (bundle == null)
			{
				// A null bundle is written as the JSON literal null, so the field is never empty.
				writer.Write("null");
			}
			else
			{
				bundle.ToJson(writer);
			}

			writer.Write('\u001f');
			if (data != null)
			{
				// The payload consumes data: the read result, its content and its stream are all
				// disposed here, so callers must not use it afterwards.
				using (data)
				{
					using (var content = data.GetContent())
					{
						using (var stream = content.GetStream())
						{
							// Rewinds so the whole content is written even if the stream was read
							// before.
							stream.Position = 0;
							if (content.IsJson)
							{
								using (var reader = new StreamReader(stream, Encoding.UTF8))
								{
									// Copies the JSON in fixed-size chunks straight into the
									// writer instead of building one large string.
									var buffer = new char[ChunkedMemoryStream.DefaultBlockSize / 4];
									do
									{
										var read = reader.Read(buffer, 0, buffer.Length);
										if (read <= 0)
										{
											break;
										}

										writer.Write(buffer, 0, read);
									}
									while (true);
								}
							}
							else
							{
								// Non-JSON content is written as base64 text, so the whole payload
								// stays a string.
								stream.WriteAsBase64(writer);
							}
						}
					}
				}
			}

			writer.Write('\u001f');
			// Zero means "no ack id" and leaves the field empty. For example, ackId 0 with
			// websocketId 7 ends the payload with two separators followed by 7.
			if (ackId != 0)
			{
				writer.Write(ackId);
			}

			writer.Write('\u001f');
			if (websocketId != 0)
			{
				writer.Write(websocketId);
			}
		}

		/// <summary>
		/// Creates an invariant culture string representing the payload.
		/// </summary>
		/// <param name="type"></param>
		/// <param name="bundle"></param>
		/// <param name="data"></param>
		/// <param name="ackId"></param>
		/// <param name="websocketId"></param>
		/// <returns></returns>
		public static string CreatePayloadString(string type, JsonBundle bundle, IReadResult data, long ackId, long websocketId = 0L)
		{
			// With the invariant culture, the long ids are written without any culture-specific
			// formatting.
			using (var writer = new StringWriter(CultureInfo.InvariantCulture))
			{
				AppendPayload(writer, type, bundle, data, ackId, websocketId);
				return writer.ToString();
			}
		}

		/// <summary>
		/// Disposes of the WebSocket proxy, unregisters it from the WebSocket server.
		/// </summary>
		public void Dispose()
		{
			if (this.disposed)
			{
				return;
			}

			// Removes the URI from the server's map so later sends to it fail; an already
			// connected socket session is not closed by this.
			this.server.Unregister(this.url);
			this.disposed = true;
		}

		/// <summary>
		/// Attempts to send the specified message over the WebSocket connection.
		/// </summary>
		/// <param name="message"></param>
		/// <returns><see langword="true"/> if the connection has been established; <see langword="false"/> if
		/// the proxy has been disposed, the server has been disposed, the connection does not exist, or
		/// the connection has not been consider established (see <see cref="Connected"/>).</returns>
		public bool Send(string message)
		{
			if (this.disposed)
			{
				return false;
			}

			// Returns false until a client handshake has attached a session to this URI, and also
			// after the URI has been unregistered.
			return this.server.Send(this.url, message);
		}

		private void OnConnectionEstablished()
		{
			// The flag is set before the event is raised, so handlers already see Connected as
			// true.
			this.connectionEstablished = true;
			ConnectionEstablished?.Invoke();
		}

		private void OnMessageRecieved(string message)
		{
			MessageRecieved?.Invoke(this, message);
		}
	}
}
