/*
 * Keeps one service provider per thread and looks services up in it. ApplicationThreadSettings
 * sets it while it is applied, and BindToApplication sets it too. Both lookups return null when no
 * provider is set.
 */
using System;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	internal static class AnalysisServices
	{
		/// <summary>
		/// Because the field is ThreadStatic, a thread on which nothing has set it sees null.
		/// </summary>
		[ThreadStatic]
		private static IServiceProvider serviceProvider;

		internal static IServiceProvider CurrentServiceProvider
		{
			get
			{
			    return serviceProvider;
			}
			set
			{
			    serviceProvider = value;
			}
		}

		public static T GetService<T>() where T : class
		{
			return (T)GetService(typeof(T));
		}

		public static T GetServiceSafe<T>() where T : class
		{
			return (T)GetServiceSafe(typeof(T));
		}

		public static object GetServiceSafe(Type serviceType)
		{
			if (serviceProvider == null)
			{
				return null;
			}
			return serviceProvider.GetService(serviceType);
		}

		public static object GetService(Type serviceType)
		{
			// Unlike GetServiceSafe, this throws unless the thread is associated with an
			// ApplicationThread or has settings applied.
			ApplicationThreadSettings.ValidateAreAppliedToCurrentThread();
			if (serviceProvider == null)
			{
				return null;
			}
			return serviceProvider.GetService(serviceType);
		}
	}
}
