/*
 * Wraps a late-bound PowerPoint automation object. The constructor either starts a new instance
 * and makes it visible, or attaches to one already running. A COM failure in either path leaves
 * the object null instead of throwing, so callers check PowerPointOK. The properties and Quit
 * reach the object through PPComHelper only after that check.
 */
using System;
using System.Runtime.InteropServices;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.PowerPoint
{
	[DoNotUseOutsideAssemblyAttribute]
	internal class PowerPointExportComHelper : IDisposable
	{
		object powerPointApp;
		DisposeTracker disposeTracker;

		public PowerPointExportComHelper(bool existing)
		{
			disposeTracker = DisposeTrackerLog<PowerPointExportComHelper>.CreateDisposeTracker();

			if (!existing)
			{
				try
				{
					Type powerPointType = Type.GetTypeFromProgID("PowerPoint.Application", true);
					powerPointApp = Activator.CreateInstance(powerPointType);
				}

				catch (COMException)
				{
					powerPointApp = null;
				}

				catch
				{
					powerPointApp = null;
					throw;
				}

				if (PowerPointOK)
				{
					PPComHelper.SetProperty(powerPointApp, "Visible", true);
				}
			}
			else
			{
				try
				{
					powerPointApp = Marshal.GetActiveObject("PowerPoint.Application");
				}
				catch (COMException)
				{
					powerPointApp = null;
				}
				catch
				{
					powerPointApp = null;
					throw;
				}
			}
		}

		public bool PowerPointOK
		{
			get
			{
				if (powerPointApp != null)
				{
					return true;
				}
				else
				{
					return false;
				}
			}
		}

		public Boolean Visible
		{
			get
			{
				if (PowerPointOK)
				{
					// COM reports true as -1, so any other value, including 1, reads as false.
					if ((int)PPComHelper.GetProperty(powerPointApp,"Visible") == -1)
					{
						return true;
					}
					else
					{
						return false;
					}
				}

				else
				{
					return false;
				}
			}
			set
			{
				if (PowerPointOK)
				{
					int val = value ? -1 : 0;
					PPComHelper.SetProperty(powerPointApp, "Visible", val);
				}
			}
		}
		public PowerPointPresentations Presentations
		{
			get
			{
				if(PowerPointOK)
				{
					return new PowerPointPresentations(PPComHelper.GetProperty(powerPointApp,"Presentations"));
				}
				else
				{
					// Null when no instance was obtained, so callers must check before use.
					return null;
				}
			}
		}

		public void Quit()
		{
			if (PowerPointOK)
			{
				PPComHelper.InvokeMethod(powerPointApp, "Quit", null);
			}
		}


		/// <summary>
		/// Releases only the reference; PowerPoint keeps running unless Quit was called first.
		/// </summary>
		public void Dispose()
		{
			DisposeTracker.DisposeAndClear(ref disposeTracker);

			if (powerPointApp!=null)
			{
				if (powerPointApp.GetType().IsCOMObject)
				{
					Marshal.ReleaseComObject(powerPointApp);
				}
			}
		}
	}
}
