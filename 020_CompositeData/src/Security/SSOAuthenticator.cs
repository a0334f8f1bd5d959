/*
 * Performs Windows single sign-on by driving SSPI InitializeSecurityContext through a token
 * exchange with the server. GetInstance rejects other platforms, and the constructor checks that
 * the current user has a domain name and picks the context flags from the SPN. The caller then
 * invokes Authenticate repeatedly, passing each server token in and sending each returned token
 * on, until IsAuthenticated is true. The credential and context handles persist between calls and
 * are released by Dispose, while each round builds and frees its own unmanaged buffers through
 * SecBufferDesc.
 */
using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.IO;
using Composite.Data.Common;
using System.Text;
using Microsoft.Win32.SafeHandles;

// See the official Kerberos interface documentation
// https://msdn.microsoft.com/en-us/library/windows/desktop/ms721592
// https://msdn.microsoft.com/en-us/library/windows/desktop/ms721588(v=vs.85).aspx for kerberos

namespace Composite.Data.Security 
{
	internal sealed class SSOAuthenticator : IDisposable
	{
		/// <summary>
		/// Byte size of the output token buffer each round. SSPI writes the client token into it
		/// and records the token's actual length in the buffer.
		/// </summary>
		public const int MAX_TOKEN_SIZE = 65536;
		private const int SECPKG_CRED_OUTBOUND = 2;
		private const int SEC_E_OK = 0;
		/// <summary>
		/// Status meaning another round is needed: the returned token must go to the server, and
		/// the server's reply must come back into Authenticate_Windows.
		/// </summary>
		private const int SEC_I_CONTINUE_NEEDED = 0x00090312;

		private const int ISC_REQ_CONFIDENTIALITY = 0x00000010;
		private const int ISC_REQ_REPLAY_DETECT = 0x00000004;   
		private const int ISC_REQ_SEQUENCE_DETECT = 0x00000008; 
		private const int ISC_REQ_CONNECTION = 0x00000800;		// connection-oriented API
		private const int ISC_REQ_DELEGATE = 0x00000001;
		private const int ISC_REQ_MUTUAL_AUTH = 0x00000002;

		private const int SECURITY_NATIVE_DREP = 0x00000010;

		private const int SECBUFFER_TOKEN = 2;

		private SecHandle hCredential;
		private SecHandle hContext;
		/// <summary>
		/// Starts as the requested ISC_REQ flags. Each InitializeSecurityContext call overwrites it
		/// with the attributes that call granted, and that value is what the next round passes as
		/// its request.
		/// </summary>
		private uint contextAttributes;

		private readonly string spn;

		private bool isComplete = false;
		internal bool IsAuthenticated 
		{
			get { return this.isComplete; }		
		}

		/// <summary>
		/// Set to Authenticate_Windows by GetInstance, which is the only place the shown code
		/// constructs an instance.
		/// </summary>
		internal AuthenticateDelegate Authenticate;

		/// <summary>
		/// The platform check runs before construction, so the constructor's GetUserNameEx call is
		/// never reached off Windows.
		/// </summary>
		public static SSOAuthenticator GetInstance(in string SPN)
		{

			if (!SupportClass.IsWindows)
			{
				throw new NotSupportedException(rb.msg(ADONetMessageKeysFields.PropertyNotSuuportedOnPlatform));
			}
			
			SSOAuthenticator instance = new SSOAuthenticator(SPN);
            instance.Authenticate = instance.Authenticate_Windows;

			return instance;
		}

		/// <summary>
		/// An empty SPN becomes null, which later selects NTLM and sends no target name, and it
		/// drops the mutual-authentication and delegation flags. A null argument skips the first
		/// branch, so it keeps the full flag set while GetCredentials_Windows still chooses NTLM
		/// for it.
		/// </summary>
		private SSOAuthenticator(in string serverPrincipal)
		{
			checkUserInDomain_Windows();

			this.spn = serverPrincipal;
			if (spn != null && spn.Length == 0)
			{
				spn = null;
				contextAttributes = ISC_REQ_CONNECTION | ISC_REQ_CONFIDENTIALITY | ISC_REQ_SEQUENCE_DETECT | ISC_REQ_REPLAY_DETECT;
			}
			else
			{
				contextAttributes = ISC_REQ_CONNECTION | ISC_REQ_CONFIDENTIALITY | ISC_REQ_SEQUENCE_DETECT | ISC_REQ_REPLAY_DETECT | ISC_REQ_MUTUAL_AUTH | ISC_REQ_DELEGATE;
			}
		}

		private void checkUserInDomain_Windows()
		{
			// GetUserNameEx returns zero on failure, and any failure stops construction with an
			// exception.
			StringBuilder dn = new StringBuilder(1024);
			var size = (uint) dn.Capacity;
			if (GetUserNameEx((int)EXTENDED_NAME_FORMAT.NameSamCompatible, dn, ref size) == 0)
			{
				throw new Exception("The current security context may not be delegated or the user is not signed onto a domain.");
			}
		}

		[DllImport("secur32.dll", CharSet=CharSet.Auto, SetLastError=false)]
		public static extern int AcquireCredentialsHandle(
			[In] string pszPrincipal,                 // name of principal
			[In] string pszPackage,                 // name of package
			[In] int fCredentialUse,                // flags indicating use
			[In] IntPtr pvLogonID,                  // pointer to logon ID
			[In] IntPtr pAuthData,                  // package specific
			[In] int pGetKeyFn,                     // pointer to function to
			[In] IntPtr pvGetKeyArgument,           // value to pass to GetKey()
			out SecHandle phCredential,             // (out) cred. handle
			out SECURITY_INTEGER ptsExpiry);             // (out) lifetime (optional)

		[DllImport("secur32.dll", CharSet = CharSet.Auto, SetLastError = false)]
		public static extern int InitializeSecurityContext(
			[In] ref SecHandle phCredential,
			[In] IntPtr phContext,
			[In] string pszTargetName,
			[In] uint fContextReq,
			[In] int Reserved1,
			[In] int TargetDataRep,
			[In] IntPtr pInput,
			[In] int Reserved2,
			[In, Out] ref SecHandle phNewContext,
			[In, Out] ref SecBufferDesc pOutput,
			out uint pfContextAttr,
			out SECURITY_INTEGER ptsExpiry);

		[DllImport("secur32.dll", CharSet = CharSet.Auto, SetLastError = false)]
		public static extern int InitializeSecurityContext(
			[In] ref SecHandle phCredential,
			[In] ref SecHandle phContext,
			[In] string pszTargetName,
			[In] uint fContextReq,
			[In] int Reserved1,
			[In] int TargetDataRep,
			[In] ref SecBufferDesc pInput,
			[In] int Reserved2,
			[In, Out] ref SecHandle phNewContext,
			[In, Out] ref SecBufferDesc pOutput,
			out uint pfContextAttr,
			out SECURITY_INTEGER ptsExpiry);

		[DllImport("secur32.dll", CharSet=CharSet.Auto, SetLastError=false)]
		public static extern int FreeCredentialsHandle(
			[In] ref SecHandle phCredential);		// handle to free

		[DllImport("secur32.dll", CharSet=CharSet.Auto, SetLastError=false)]
		public static extern int DeleteSecurityContext(
			[In] ref SecHandle phContext);		    // handle to delete

		private void GetCredentials_Windows()
		{
			int rc;
			SECURITY_INTEGER ptsExpiry;

		    // Acquires credentials for outbound use, with Kerberos when an SPN is set and NTLM
		    // otherwise. The handle lands in hCredential and is freed in Dispose.
		    rc = AcquireCredentialsHandle(
		        string.Empty, 
		        this.spn == null ? "NTLM" : "Kerberos",
		        SECPKG_CRED_OUTBOUND,
		        IntPtr.Zero,
		        IntPtr.Zero,
		        0,
		        IntPtr.Zero,
		        out hCredential, 
		        out ptsExpiry);

			if (rc != SEC_E_OK)
			{
				throw new IOException("AcquireCredentialsHandle failed: " + rc);
			}
		}

		/// <summary>
		/// Each call is one handshake round. The first round, when neither handle exists yet,
		/// acquires credentials and starts a context with no input, so inToken is not read then.
		/// Later rounds pass inToken with the existing context. If a round returns
		/// SEC_I_CONTINUE_NEEDED, IsAuthenticated stays false and the caller sends outToken, then
		/// calls again with the server's reply. SEC_E_OK sets IsAuthenticated, and its outToken is
		/// still returned.
		/// </summary>
		public void Authenticate_Windows(in byte[] inToken, out byte[] outToken)
		{
            int rc = 0;
            var clientSendBuf = new SecBufferDesc(MAX_TOKEN_SIZE);
			var serverReceivedBuf = new SecBufferDesc(inToken);

			try
			{
				SECURITY_INTEGER ptsExpiry;

				// Both handles empty means no round has run yet. Dispose zeroes them, so a call
				// after Dispose starts over from credentials.
				if (!this.hCredential.IsValid() && !this.hContext.IsValid())
				{
					GetCredentials_Windows();

					rc = InitializeSecurityContext(
						ref this.hCredential,
						IntPtr.Zero,	// context
						this.spn,
						this.contextAttributes,
						0,              // Reserved1
						SECURITY_NATIVE_DREP,
						IntPtr.Zero,	// input buffer
						0,              // Reserved2
						ref this.hContext,
						ref clientSendBuf,
						out this.contextAttributes,
						out ptsExpiry);

				}
				else
				{
					rc = InitializeSecurityContext(
						ref this.hCredential,
						ref this.hContext,
						this.spn,
						this.contextAttributes,
						0,              // Reserved1
						SECURITY_NATIVE_DREP,
						ref serverReceivedBuf,
						0,              // Reserved2
						ref this.hContext,
						ref clientSendBuf,
						out this.contextAttributes,
						out ptsExpiry);
				}

		        // Set before the status check, so any status other than SEC_E_OK, including a
		        // failure, leaves IsAuthenticated false.
		        this.isComplete = (rc == SEC_E_OK);

				if (rc == SEC_E_OK || rc == SEC_I_CONTINUE_NEEDED)
				{
					// SSPI has rewritten the buffer length to the token size, so To reads the
					// SecBuffer back from unmanaged memory. It copies the bytes into a managed
					// array before the finally block frees them.
					clientSendBuf.To(out outToken);
					return;
				}

				var ex = new Win32Exception(rc);
				throw new IOException("InitializeSecurityContext failed: " + ex.Message);
		    }
			finally
			{
				serverReceivedBuf.Dispose();
				clientSendBuf.Dispose();
			}
		}	

		[DllImport("secur32.dll", CharSet = CharSet.Auto, SetLastError = false)]
		public static extern int GetUserNameEx(
			[In] int nameFormat,
			StringBuilder userName,
			ref uint userNameSize);


		/// <summary>
		/// Handles are zeroed after release, so a second Dispose does nothing.
		/// </summary>
		public void Dispose()
		{
			if (SupportClass.IsWindows)
			{
				if (this.hCredential.IsValid())
				{
					FreeCredentialsHandle(ref this.hCredential);
					this.hCredential = SecHandle.Zero;
				}

				if (this.hContext.IsValid())
				{
					DeleteSecurityContext(ref this.hContext);
					this.hContext = SecHandle.Zero;
				}
			}
		}

		internal delegate void AuthenticateDelegate(in byte[] inToken, out byte[] outToken);

		/// <summary>
		/// Mirrors the two-pointer SSPI handle. Zero is the default value, and IsValid treats both
		/// words being zero as "no handle", which is how Authenticate_Windows detects the first
		/// round.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct SecHandle
		{
			private readonly IntPtr LowPart;
			private readonly IntPtr HighPart;

			public static SecHandle Zero;

			public bool IsValid()
			{
				return LowPart != IntPtr.Zero || HighPart != IntPtr.Zero;
			}

		}

		[StructLayout(LayoutKind.Sequential)]
		internal struct SECURITY_INTEGER
		{
            private readonly uint LowPart;
            private readonly int HighPart;
		}

		/// <summary>
		/// Field order follows the SSPI SecBuffer layout: byte count, buffer type, pointer. Every
		/// instance here is a token buffer.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct SecBuffer : IDisposable
		{
			private readonly int cbBuffer;	// size of buffer, in bytes
			private readonly int BufferType;	// type of buffer
			private IntPtr pvBuffer; // pointer to buffer

			public SecBuffer(int bufferSize)
			{
				cbBuffer = bufferSize;
				BufferType = SECBUFFER_TOKEN;
				pvBuffer = Marshal.AllocHGlobal(MAX_TOKEN_SIZE);
			}

			public SecBuffer(byte[] token)
			{
				BufferType = SECBUFFER_TOKEN;
				// A null or empty token gives a zero-length buffer with a null pointer, which
				// Dispose skips.
				if (token == null || token.Length == 0)
				{
					cbBuffer = 0;
					pvBuffer = IntPtr.Zero;
					return;
				}

				cbBuffer = token.Length;
				pvBuffer = Marshal.AllocHGlobal(cbBuffer);
				Marshal.Copy(token, 0, pvBuffer, cbBuffer);
			}

			public void To( out byte[] token)
			{
				token = new byte[cbBuffer];
                Marshal.Copy(pvBuffer, token, 0, cbBuffer);
			}

			public void Dispose()
			{
				if (pvBuffer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(pvBuffer);
					pvBuffer = IntPtr.Zero;
				}
			}

			public override string ToString()
			{
				return "cbBuffer=" + cbBuffer + ", pvBuffer=" + pvBuffer;
			}

		}

		/// <summary>
		/// Holds one SecBuffer with version 0. The SecBuffer is copied into a separately allocated
		/// block, and that unmanaged copy is what SSPI updates. Dispose must read it back to free
		/// the token memory before freeing the block itself.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)] 
		internal struct SecBufferDesc : IDisposable
		{
			private readonly int ulVersion;
			private readonly int cBuffers;
			private IntPtr pBuffers;

			public SecBufferDesc(int bufferSize)
			{
				ulVersion = 0;
				cBuffers = 1;
				var buffer = new SecBuffer(bufferSize);
				pBuffers = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
				Marshal.StructureToPtr(buffer, pBuffers, false);
			}

			public SecBufferDesc(byte[] token)
			{
				ulVersion = 0;
				cBuffers = 1;
				var buffer = new SecBuffer(token);
				pBuffers = Marshal.AllocHGlobal(Marshal.SizeOf(buffer));
				Marshal.StructureToPtr(buffer, pBuffers, false);
			}

			public void To(out byte[] outToken)
			{
				var buffer = (SecBuffer)Marshal.PtrToStructure(this.pBuffers, typeof(SecBuffer));
				buffer.To(out outToken);
			}

			public void Dispose()
			{
				if (pBuffers != IntPtr.Zero)
				{
					var buffer = (SecBuffer)Marshal.PtrToStructure(this.pBuffers, typeof(SecBuffer));
					buffer.Dispose();
					Marshal.FreeHGlobal(pBuffers);
					pBuffers = IntPtr.Zero;
				}
			}

			public override string ToString()
			{
				var buffer = (SecBuffer)Marshal.PtrToStructure(this.pBuffers, typeof(SecBuffer));
				return buffer.ToString();
			}
		}

		private enum EXTENDED_NAME_FORMAT
		{
			NameUnknown = 0,
			NameFullyQualifiedDN = 1,
			NameSamCompatible = 2,
			NameDisplay = 3,
			NameUniqueId = 6,
			NameCanonical = 7,
			NameUserPrincipal = 8,
			NameCanonicalEx = 9,
			NameServicePrincipal = 10,
			NameDnsDomain = 12
		}

		/// <summary>
		/// Resource bundle for messages thrown from this class, such as the platform error in
		/// GetInstance.
		/// </summary>
		private static readonly ADONetMessages rb = ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");
	}
}
