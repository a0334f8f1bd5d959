/*
 * Shows the state of long-running work on the owner form's taskbar button, and flashes the button
 * when work ends while the form is in the background. Callers create TaskBarStatus objects. Each
 * one registers itself when created and unregisters on Dispose, and after every change
 * UpdateTaskBar repaints the button from the newest status still alive, so statuses nest like a
 * stack. When the ShowStatusInTaskBar preference is off, owner stays null and every method returns
 * at once. When the taskbar COM object cannot be created, only the progress calls are skipped and
 * flashing still works.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Form=System.Windows.Forms.Form;
using Keys = System.Windows.Forms.Keys;

namespace Elteno.Dxp.Forms.Framework
{
	class TaskBarList : IDisposable
	{
		/// <summary>
		/// Null when creation failed or the object lacks the interface; every call goes through ?.
		/// so progress updates then do nothing.
		/// </summary>
		private ITaskbarList3Partial taskbarList;
		private readonly Form owner;
		/// <summary>
		/// IUnknown reference taken in the constructor and released in Dispose; a non-zero value is
		/// what tells Dispose there is something to reset and release.
		/// </summary>
		private nint taskbarListPtr = IntPtr.Zero;
		/// <summary>
		/// With false, IndeterminateGreen would clear the indicator instead of animating it.
		/// </summary>
		private readonly bool showGreenAnimation = true;
		private readonly List<TaskBarStatus> statuses = new List<TaskBarStatus>();

		public TaskBarList(Form owner, PreferenceManager preferenceManager)
		{
			// Return if not shown in taskbar
			if (!preferenceManager.GetPreference<ApplicationPreferences>().ShowStatusInTaskBar) return;
			// owner is assigned only past the preference check, so a null owner is the flag that
			// switches the whole class off.
			this.owner = owner;
			try
			{
				// Creates the shell taskbar object by its class id; the true argument makes a
				// missing class throw, which lands in the catch below.
				object taskbarObject = Activator.CreateInstance(Type.GetTypeFromCLSID(new Guid("56FDF344-FD6D-11d0-958A-006097C9A090"), true));
				taskbarListPtr = Marshal.GetIUnknownForObject(taskbarObject);
				taskbarList = taskbarObject as ITaskbarList3Partial;
				// HrInit has to be called before any other method of the interface.
				taskbarList?.HrInit();
			}
			catch (Exception)
			{
				taskbarList = null;
			}
		}

		public void Dispose()
		{
			if (taskbarListPtr != IntPtr.Zero)
			{
				// Every status should have been disposed by now; clearing and then updating
				// returns the button to no progress before the COM reference is released.
				ConsistencyChecker.Assert(statuses.Count == 0, "Non-removed task bar statuses?");
				statuses.Clear();
				UpdateTaskBar();
				Marshal.Release(taskbarListPtr);
				taskbarListPtr = IntPtr.Zero;
				taskbarList = null;
			}
		}

		/// <summary>
		/// Taskbar looks a status can ask for; None also counts as a status, so it hides any older
		/// entry beneath it.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal enum TaskBarStatusEnum
		{
			None,
			IndeterminateGreen,
			FullGreen,
			FullYellowPrompt,
			FullRedError
		}

		[DoNotUseOutsideAssembly]
		internal class TaskBarStatus : IDisposable
		{
			private readonly TaskBarList owner;
			[DoNotUseOutsideAssembly]
			internal TaskBarStatusEnum TaskBarStatusEnum { get; }

			[DoNotUseOutsideAssembly]
			internal TaskBarStatus(TaskBarList owner, TaskBarStatusEnum status)
			{
				this.owner = owner;
				TaskBarStatusEnum = status;
				// Registering in the constructor repaints the taskbar at once, and the status
				// stays in effect until this object is disposed.
				this.owner.Add(this);
			}

			public void Dispose()
			{
				// Removes only this instance, after which the next newest status, or none, takes
				// over.
				owner.Remove(this);
			}
		}

		internal TaskBarStatus CreatePromptStatus()
		{
			// Returns null when taskbar status is switched off; a using block over the result
			// simply skips Dispose on null.
			if (owner == null) return null;
			// In the foreground a prompt needs no highlight, so a None status is pushed, which
			// still masks older statuses until it is disposed.
			return new TaskBarStatus(this, IsInForeground() ? TaskBarStatusEnum.None : TaskBarStatusEnum.FullYellowPrompt);
		}

		internal void ProgressDoneFlashIfNotForegroundWindow()
		{
			if (owner == null) return;
			// No flash while any status is still registered, since the taskbar is already showing
			// one.
			if (statuses.Count > 0) return;
			// Only flash if we don't have the foreground
			if (!IsInForeground())
			{
				NativeMethods.FLASHWINFO flashInfo;
				flashInfo = new NativeMethods.FLASHWINFO();
				flashInfo.cbSize = Convert.ToUInt32(Marshal.SizeOf(flashInfo));
				flashInfo.hwnd = owner.Handle;
				// Flag 2 flashes only the taskbar button, once, with a 220 ms interval.
				flashInfo.dwFlags = 2u;
				flashInfo.uCount = 1;
				flashInfo.dwTimeout = 220;
				NativeMethods.FlashWindowEx(ref flashInfo);
			}
		}

		private bool IsInForeground()
		{
			nint currentForeground = NativeMethods.GetForegroundWindow();
			if (currentForeground != IntPtr.Zero)
			{
				// Walks from the foreground form up through its Owner chain, so a dialog owned by
				// the owner form counts as the owner being in the foreground.
				for (Form f = System.Windows.Forms.Control.FromHandle(currentForeground) as Form; f != null; f = f.Owner)
				{
					// If the current window is not a Form, then its window handle cannot be cast to a Form object.
					// If so, Control.FromHandle() will return null, so when we reach this line then f == null. In this case
					// this loop will end (no more calls to f.Owner) and false will be returned. 
					if (f == owner)
					{
						return true;
					}
				}
			}
			return false;
		}

		private void UpdateTaskBar()
		{
			if (owner == null) return;
			NativeMethods.FLASHWINFO flashInfo;
            flashInfo = new NativeMethods.FLASHWINFO();
			flashInfo.cbSize = Convert.ToUInt32(Marshal.SizeOf(flashInfo));
			flashInfo.hwnd = owner.Handle;
			// Flags 0 with a count of 0 stop any flashing started by
			// ProgressDoneFlashIfNotForegroundWindow before the new state is shown.
			flashInfo.dwFlags = 0u;
			flashInfo.uCount = 0;
			flashInfo.dwTimeout = 0;
			NativeMethods.FlashWindowEx(ref flashInfo);
			
			TaskBarStatusEnum bestMatch = TaskBarStatusEnum.None;
			if (statuses.Count > 0)
			{
				// Last() is the newest surviving status. Example: push FullGreen, then
				// FullRedError, and the button shows red; dispose the red one and it turns green
				// again.
				TaskBarStatus bestStatus = statuses.Last();
				bestMatch = bestStatus.TaskBarStatusEnum;
			}
			switch (bestMatch)
			{
				case TaskBarStatusEnum.None:
					taskbarList?.SetProgressState(owner.Handle, 0);
					break;

				case TaskBarStatusEnum.IndeterminateGreen:
					taskbarList?.SetProgressState(owner.Handle, showGreenAnimation ? 1 : 0);
					break;

				case TaskBarStatusEnum.FullGreen:
					// Full statuses set the bar to 100 of 100, so the colored state fills the
					// whole button.
					taskbarList?.SetProgressValue(owner.Handle, 100, 100);
					taskbarList?.SetProgressState(owner.Handle, 2);
					break;

				case TaskBarStatusEnum.FullRedError:
					taskbarList?.SetProgressValue(owner.Handle, 100, 100);
					taskbarList?.SetProgressState(owner.Handle, 4);
					break;

				case TaskBarStatusEnum.FullYellowPrompt:
					taskbarList?.SetProgressValue(owner.Handle, 100, 100);
					taskbarList?.SetProgressState(owner.Handle, 8);
					break;
			}
		}

		private void Add(TaskBarStatus newStatus)
		{
			statuses.Add(newStatus);
			UpdateTaskBar();
		}

		private void Remove(TaskBarStatus statusToRemove)
		{
			// RemoveAll compares by reference, so disposing twice is harmless and the order of the
			// remaining statuses is kept.
			statuses.RemoveAll(tbs => tbs == statusToRemove);
			UpdateTaskBar();
		}
		
		/// <summary>
		/// Only some methods are called, but every earlier method must stay declared in this order
		/// because COM interop maps them to vtable slots by position.
		/// </summary>
		[
			ComImport,
			Guid("c43dc798-95d1-4bea-9030-bb99e2983a1a"),
			InterfaceType(ComInterfaceType.InterfaceIsIUnknown)
		]
		internal interface ITaskbarList3Partial
		{

			// ITaskbarList
			[PreserveSig]
			void HrInit();
			[PreserveSig]
			void AddTab(nint hwnd);
			[PreserveSig]
			void DeleteTab(nint hwnd);
			[PreserveSig]
			void ActivateTab(nint hwnd);
			[PreserveSig]
			void SetActiveAlt(nint hwnd);

			
			// ITaskbarList2
			[PreserveSig]
			void MarkFullscreenWindow(
				nint hwnd,
				[MarshalAs(UnmanagedType.Bool)] bool fFullscreen);


			// ITaskbarList3
			
			[PreserveSig]
			void SetProgressValue(nint hwnd, ulong ullCompleted, ulong ullTotal);
			
			[PreserveSig]
			void SetProgressState(nint hwnd, int tbpFlags);		
		}
	}
}
