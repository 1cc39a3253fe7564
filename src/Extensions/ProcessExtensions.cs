/*
 * Adds a Parent extension to Process that finds the process which started it, using native Windows
 * calls. It opens the target process with limited query rights, reads its basic information block,
 * takes the parent id from it and closes the handle again.
 */
using  System ;
using  System.ComponentModel ;
using  System.Diagnostics ;
using  System.Runtime.InteropServices ;

namespace Wpf.Ui.Demo.Mvvm.Extensions;

public static class ProcessExtensions
{
	private static class NativeMethods
	{
		[DllImport("kernel32.dll")]
		internal static extern IntPtr OpenProcess(ProcessAccessRights dwDesiredAccess, [MarshalAs(UnmanagedType.Bool)] bool bInheritHandle, int dwProcessId);

		[DllImport("kernel32.dll")]
		internal static extern bool CloseHandle(IntPtr hHandle);
	}

	[StructLayout(LayoutKind.Sequential)]
	private struct PROCESS_BASIC_INFORMATION
	{
		public IntPtr Reserved1;

		public IntPtr PebBaseAddress;

		public IntPtr Reserved2_0;

		public IntPtr Reserved2_1;

		public IntPtr UniqueProcessId;

		public IntPtr InheritedFromUniqueProcessId;
	}

	[DllImport("ntdll.dll")]
	private static extern int NtQueryInformationProcess(IntPtr processHandle, int processInformationClass, ref PROCESS_BASIC_INFORMATION processInformation, int processInformationLength, out int returnLength);

	[Flags]
	private enum ProcessAccessRights: uint
	{
		/// <summary>
		/// Only the one access right the lookup needs is declared.
		/// </summary>
		QueryLimitedInformation = 4096u
	}

	/// <summary>
	/// Returns null rather than throwing on any failure: the target cannot be opened, the query
	/// fails, or no process with the parent id is running any more.
	/// </summary>
	public static Process? Parent(this Process process)
	{
		try
		{
			IntPtr processHandle = NativeMethods.OpenProcess(ProcessAccessRights.QueryLimitedInformation, bInheritHandle: false, process.Id);
			if (processHandle == IntPtr.Zero)
			{
				throw new Win32Exception();
			}
			try
			{
				PROCESS_BASIC_INFORMATION processInformation = default(PROCESS_BASIC_INFORMATION);

				// Information class 0 asks for the basic information layout of the struct above; a
				// nonzero status counts as failure.
				if (NtQueryInformationProcess(processHandle, 0, ref processInformation, Marshal.SizeOf(processInformation), out var _) != 0)
				{
					throw new Win32Exception();
				}
				return Process.GetProcessById(processInformation.InheritedFromUniqueProcessId.ToInt32());
			}
			finally
			{
				// Runs whether the lookup succeeded or threw, so the native handle is always
				// released.
				NativeMethods.CloseHandle(processHandle);
			}
		}
		catch
		{
			return null;
		}
	}
}
