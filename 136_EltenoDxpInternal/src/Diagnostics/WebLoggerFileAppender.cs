using log4net.Appender;
using log4net.Core;
using log4net.Util;

using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Internal.Diagnostics {
	/// <summary>
	/// This RollingFileAppender writes its header only into an empty log file.
	/// </summary>
	internal class WebLoggerFileAppender : RollingFileAppender {
		//we are doing this to overcome issue in log appenders.
		protected override void WriteHeader() {
			// The header is written only when the locked file is empty, so appending to an
			// existing log never repeats it.
			if (LockingModel.AcquireLock().Length == 0L) {
				base.WriteHeader();
			}
		}
	}
}
