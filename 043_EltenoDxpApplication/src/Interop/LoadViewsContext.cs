using System;
using System.Reflection;
using System.Runtime.InteropServices;
using log4net;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Interop
{
	/// <summary>
	/// This is a COM Class that is the ILoadViewsContext
	/// interface plus a COM interface plus a GUID.
	/// </summary>
	/// <remarks>
	/// The constructor creates a COM ILoadViewsContext Object,
	/// passes in a AnalysisApplication.
	/// The reason the this ILoadViewsContext is being created in the Analysis is to make
	/// sure that it is created to the same process (only independent
	/// COM Instances can be passed across process boundaries).
	/// </remarks>
	[EltenoInternal]
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.AutoDispatch)]
	[Guid("8b9a5de6-deb8-11db-97f1-0011d8b1a5f4")]
	public sealed class LoadViewsContext : AnalysisApplicationContext, ILoadViewsContext
	{
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(LoadViewsContext));
		private readonly DocumentView initialDocumentView;

		/// <summary>
		/// Constructor for LoadViewsContext which takes an application as a parameter.
		/// </summary>
		public LoadViewsContext(AnalysisApplication application) : base(application)
		{
			// Captures the view that is current when the context is built. Objects requested later
			// are then created in this same view, not in whatever view is current when the call
			// arrives.
			initialDocumentView = DocumentView.Current;
		}

		/// <summary>
		/// Creates a new instance of an object. The instance will be an <see cref="AnalysisApplicationComView"/>.
		/// The constructor of the type must accept a single argument of type <see cref="AnalysisApplication"/>.
		///  </summary>
		/// <param name="assemblyQualifiedTypeName">The full name of the type. The full name is a concatenation
		/// of the namespace and the class name. The acceptable format for this parameter is specified in
		/// the CodeBase property.</param>
		/// <returns>a new instance of an object. The instance will be a <see cref="AnalysisApplicationComView"/>-instance.</returns>
		public object CreateObject(string assemblyQualifiedTypeName)
		{
			if (log.IsInfoEnabled)
			{
				log.Info(Localization.Format("Creating object from assemblyQualifiedName '{0}'.", assemblyQualifiedTypeName));
			}

			Type type = null;
			try
			{
				// With throwOnError true, an unknown or unloadable name throws instead of
				// returning null. The exception is logged and rethrown unchanged.
				type = Type.GetType(assemblyQualifiedTypeName, true);
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled)
				{
					log.Error(Localization.Format("Failed to get type '{0}'.", assemblyQualifiedTypeName), ex);
				}
				throw;
			}

			return CreateInstance(type);
		}

		/// <summary>
		/// Creates a new instance of an object. The instance will be an <see cref="AnalysisApplicationComView"/>.
		/// The constructor of the type must accept a single argument of type <see cref="AnalysisApplication"/>.
		///  </summary>
		/// <param name="typeName">The full name of the type. The full name is a concatenation
		/// of the namespace and the class name.</param>
		/// <param name="codeBase">A URI string describing the path of the assembly that contains the type.</param>
		/// <returns>The new instance.</returns>
		public object CreateObjectFrom(string typeName, string codeBase)
		{
			if (log.IsInfoEnabled)
			{
				log.Info(Localization.Format("Creating object of type '{0}' from codebase '{1}'.", typeName, codeBase));
			}

			Assembly assembly = null;
			try
			{
				// The codebase may arrive URL-escaped. The decoded form replaces it from here on,
				// for the Uri, LoadFrom and every later log message.
				string unescapedCodeBase = WebLink.DecodeUrl(codeBase);
				if (unescapedCodeBase != codeBase)
				{
					codeBase = unescapedCodeBase;
					if (log.IsWarnEnabled)
						log.Warn(Localization.Format("Unescaping codebase to '{0}'.", codeBase));
				}

				Uri uri = new Uri(codeBase);
				// Non-file schemes such as http are rejected before Assembly.LoadFrom is reached.
				if (!uri.IsFile)
				{
					throw new ArgumentException("The codeBase must be a file URI.", "codeBase");
				}

				assembly = Assembly.LoadFrom(codeBase);
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled)
				{
					log.Error(Localization.Format("Failed to load assembly from codebase '{0}'.", codeBase), ex);
				}
				throw;
			}
			Type type = null;
			try
			{
				// The name is resolved only within the loaded assembly, and a missing type throws.
				type = assembly.GetType(typeName, true);
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled)
				{
					log.Error(Localization.Format("Failed to get type '{0}' from assembly at codebase '{1}'.", typeName, codeBase), ex);
				}
				throw;
			}

			return CreateInstance(type);
		}

		/// <summary>
		/// The type needs a public constructor taking one AnalysisApplication and must derive from
		/// AnalysisApplicationComView. Otherwise an ArgumentException is thrown. The constructor is
		/// checked first, so a type failing both reports the missing constructor.
		/// </summary>
		private object CreateInstance(Type type)
		{
			try
			{
				// Verify that the type has a constructor that takes an AnalysisApplication
				ConstructorInfo ci = type.GetConstructor(new Type[]{typeof(AnalysisApplication)});
				if (ci == null)
				{
					throw new ArgumentException(Localization.Format("The specified type ('{0}') has no public constructor with one parameter of type '{1}'.",
						type.FullName, typeof(AnalysisApplication).FullName));
				}

				// Verify that the type derives from AnalysisApplicationComView.
				if (!typeof(AnalysisApplicationComView).IsAssignableFrom(type))
				{
					throw new ArgumentException(Localization.Format("The specified type ('{0}') does not derive from '{1}'.",
						type.FullName, typeof(AnalysisApplicationComView).FullName));
				}

				// The constructor runs while the view captured at construction is in use, for the
				// duration of this using block.
				using (DocumentView.BeginUse(initialDocumentView))
				{
					// Invoke the constructor.
					Object instance = ci.Invoke(new object[] { this.AnalysisApplication });

					if (log.IsDebugEnabled)
					{
						log.Debug(Localization.Format("Successfully created object of type '{0}'.", type.FullName));
					}

					return instance;
				}
			}
			catch (Exception ex)
			{
				if (log.IsErrorEnabled)
				{
					// This catches both the validation failures above and anything the constructor
					// throws. Reflection wraps the latter in TargetInvocationException.
					log.Error(Localization.Format("Failed to create instance of type '{0}'.", type.FullName), ex);
				}
				throw;
			}
		}
	}
}
