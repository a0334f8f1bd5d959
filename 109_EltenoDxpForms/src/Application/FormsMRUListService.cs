using System;
using System.Runtime.InteropServices;
using System.Security;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Application
{
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class FormsMRUListService : MRUListService
	{
		public FormsMRUListService() : base()
		{
		}

		public FormsMRUListService(Int32 maxEntries) : base(maxEntries)
		{
		}

		/// <summary>
		/// Registers the MRUList preference only once, so calling this more than once does no harm.
		/// </summary>
		internal static new void RegisterPreference(PreferenceRegistrationService service)
		{
			Robustness.ValidateArgumentNotNull("service", service);
			if (!service.PreferenceExists<MRUList>())
			{
				service.RegisterPreference(PreferenceFactory.CreateSimpleFactory<MRUList>());
			}
		}

		/// <summary>
		/// File entries are also passed to the Windows recent documents list as full Unicode paths;
		/// entries that are not MRUListFileItem only go into the application's own list.
		/// </summary>
		public override void AddEntry(MRUListItem entry)
		{
			base.AddEntry(entry);
			MRUListFileItem fileItem = entry as MRUListFileItem;
			if (fileItem != null)
			{
				NativeMethods.SHAddToRecentDocs(NativeMethods.ShellAddToRecentDocsFlags.SHARD_PATHW, fileItem.FilePath);
			}
		}

		/// <summary>
		/// The list is persisted per user under "RecentlyUsedItems"; a change to the persisted
		/// shape of MRUList needs a matching change to this version attribute.
		/// </summary>
		[PersistenceVersion(6, 0)]
		private class MRUList : MRUListBase
		{
			public MRUList() : base("RecentlyUsedItems", PreferencePersistenceScope.Server)
			{
			}
		}

		protected override MRUListBase GetPreferenceCore(PreferenceManager preferenceManager)
		{
			return preferenceManager.GetPreference<MRUList>();
		}

		private static class NativeMethods
		{
			/// <summary>Include the newly created item in the Recent Docs folder, and notify any running applications that the data have been updated.</summary>
			/// <see href="https://msdn.microsoft.com/en-us/library/windows/desktop/bb762558(v=vs.85).aspx?f=255&MSPPError=-2147217396"/>
			[DllImport("shell32.dll")]
			public static extern void SHAddToRecentDocs([In] NativeMethods.ShellAddToRecentDocsFlags flags, [In, MarshalAs(UnmanagedType.LPWStr)] string file);

			/// <see href="https://msdn.microsoft.com/en-us/library/windows/desktop/bb762558(v=vs.85).aspx?f=255&MSPPError=-2147217396"/>
			public enum ShellAddToRecentDocsFlags : uint
			{
				/// <summary>The <paramref name="file" /> parameter is a pointer to an ITEMIDLIST structure that uniquely identifies the file.</summary>
				SHARD_PIDL = 0x00000001,
				/// <summary>The <paramref name="file" /> parameter is the path of the item as a null-terminated string. The string is any valid UNICODE length, but will be truncated at 260 characters.</summary>
				SHARD_PATH = 0x00000002,
				/// <summary>The <paramref name="file" /> parameter is the path of the item as a null-terminated string. The string is any valid length and will not be truncated.</summary>
				/// <remarks>This value was introduced in Windows Vista and Windows XP with SP2.</remarks>
				SHARD_PATHW = 0x00000003
			}
		}
	}
}
