using log4net;
using log4net.Repository.Hierarchy;

namespace Elteno.Dxp.Internal.Diagnostics
{
	/// <summary>
	/// Internal class handling log4net
	/// </summary>
	internal static class Log4NetMethods
	{
		internal static string GeneratedLog4NetFileName => "Elteno.Dxp.Gen.log4net.config.DO.NOT.EDIT";

		/// <summary>
		/// Internal method returning current log level
		/// </summary>
		/// <returns>The log level</returns>
		internal static string GetRootLoggingLevel()
		{
			// Returns "Unknown" when log4net is not using a Hierarchy repository or the root is
			// not a RootLogger.
			if (LogManager.GetRepository() is Hierarchy logRepository)
			{
				if (logRepository.Root is RootLogger rootLogger)
				{
					return rootLogger.Level.ToString();
				}
			}
			return "Unknown";
		}
	}
}
