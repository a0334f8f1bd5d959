/*
 * Numeric error codes grouped by range: 1000x file format, 2000x load and I/O, 30001 permissions,
 * 40001 memory, 50001 library, 60001 cancel, and 7000x data sources.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Monitoring
{
	enum ErrorCodes
	{
		NotAnError = 0,
		FileCorruptMissingRequiredEntry = 10001,
		IncompatibleVersion = 10002,
		FileCorrupt = 10003,
		IncompatibleDevelopmentVersion = 10004,

		LoadFileUnknownError = 20000,
		IOException = 20001,

		LoadFileNoPermissions = 30001,

		LoadFileOutOfMemory = 40001,

		LibraryFailedLoad = 50001,

		UnknownError = 100000,
		CanceledByUser = 60001,

		FailedToExecuteDataSource = 70001,
		CouldNotCreateDatabaseConnection = 70002,
		FailedToOpenInformationLink = 70003,
	}
}
