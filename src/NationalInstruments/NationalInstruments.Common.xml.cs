/*
 * Shared contracts for the measurement library: a byte-sized digital pin state, a typed callback
 * delegate, disposal and callback-synchronization interfaces, a sample-interval mode, a COM
 * licensing class with its interface, a time-unit enum, and logger registration with message
 * levels. IIndicateDisposed extends IDisposable with an IsDisposed flag whose getter is marked
 * AccessibleAfterDispose, and IBuffer in the DataInfrastructure namespace builds on it. The COM
 * class and interface must keep matching DispIds, because both are bound to the same COM object.
 */
namespace NationalInstruments
{
	/// <summary>
	/// Stored as a byte; values 0 to 2 are Force states and 3 to 7 are Compare states, so a test of
	/// value &gt;= CompareLow separates the two groups.
	/// </summary>
	public enum DigitalState : byte
	{
		ForceDown = 0,
		ForceUp = 1,
		ForceOff = 2,
		CompareLow = 3,
		CompareHigh = 4,
		CompareUnknown = 5,
		CompareOff = 6,
		CompareValid = 7
	}

	/// <summary>
	/// Receives only the event args, with no sender; TEventArgs must derive from EventArgs.
	/// </summary>
	public delegate void EventSynchronizationCallback<TEventArgs>(TEventArgs e) where TEventArgs : global::System.EventArgs;

	public interface IIndicateDisposed : global::System.IDisposable
	{
		bool IsDisposed { [AccessibleAfterDispose] get; }
	}

	/// <summary>
	/// A flag that switches callback synchronization on or off; ISynchronizeCallbacks instead takes
	/// an explicit ISynchronizeInvoke object, such as a Windows Forms control, to invoke through.
	/// </summary>
	public interface ISupportSynchronizationContext
	{
		bool SynchronizeCallbacks { get; set; }
	}

	public interface ISynchronizeCallbacks
	{
		global::System.ComponentModel.ISynchronizeInvoke SynchronizingObject { get; set; }
	}

	/// <summary>
	/// None is 0, so a default mode is None.
	/// </summary>
	public enum WaveformSampleIntervalMode
	{
		None = 0,
		Regular = 1,
		Irregular = 2
	}
}

namespace NationalInstruments.Internal
{
	/// <summary>
	/// A COM coclass wrapper: because of ComImport and the Guid, new CLManagerClass() creates the
	/// COM object with that class ID, and the runtime forwards each extern InternalCall method to
	/// it. ClassInterfaceType.None means no class interface is generated, so callers go through
	/// ICLManager. The DispIds 1 to 5 must stay equal to those on ICLManager.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.ClassInterface(global::System.Runtime.InteropServices.ClassInterfaceType.None)]
	[global::System.Runtime.InteropServices.TypeLibType(global::System.Runtime.InteropServices.TypeLibTypeFlags.FCanCreate)]
	[global::System.Runtime.InteropServices.Guid("DF639EFF-CAD4-47BB-87A4-7FE05E4F26A8")]
	[global::System.Runtime.InteropServices.ComVisible(true)]
	public class CLManagerClass : ICLManager, CLManager
	{
		/// <summary>
		/// Versions pass as three ints (major, minor, maintenance); the edition string is
		/// marshalled as a BSTR.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[global::System.Runtime.InteropServices.DispId(1)]
		public virtual extern int DoLicenseCheckout([global::System.Runtime.InteropServices.In] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string licenseEdition, [global::System.Runtime.InteropServices.In] int majorVer, [global::System.Runtime.InteropServices.In] int minorVer, [global::System.Runtime.InteropServices.In] int maintVer, [global::System.Runtime.InteropServices.In] bool startDemo, [global::System.Runtime.InteropServices.In] bool anyDemo);

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[global::System.Runtime.InteropServices.DispId(2)]
		public virtual extern void DoLicenseCheckin([global::System.Runtime.InteropServices.In] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string licenseEdition, [global::System.Runtime.InteropServices.In] int majorVer, [global::System.Runtime.InteropServices.In] int minorVer, [global::System.Runtime.InteropServices.In] int maintVer);

		/// <summary>
		/// Takes only the version, with no edition string, unlike DoLicenseCheckin.
		/// </summary>
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[global::System.Runtime.InteropServices.DispId(3)]
		public virtual extern void DoAllLicenseCheckin([global::System.Runtime.InteropServices.In] int majorVer, [global::System.Runtime.InteropServices.In] int minorVer, [global::System.Runtime.InteropServices.In] int maintVer);

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[global::System.Runtime.InteropServices.DispId(4)]
		public virtual extern void UpdateLastCheckoutTime();

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[global::System.Runtime.InteropServices.DispId(5)]
		public virtual extern int GetNumberOfCheckouts([global::System.Runtime.InteropServices.In] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string licenseEdition, [global::System.Runtime.InteropServices.In] int majorVer, [global::System.Runtime.InteropServices.In] int minorVer, [global::System.Runtime.InteropServices.In] int maintVer);
	}

	/// <summary>
	/// A dual interface (FDual, FDispatchable), so clients can bind early through the vtable or
	/// late through IDispatch using the DispIds. The member order defines the vtable layout, so
	/// members must not be reordered. FNonExtensible fixes the member set at run time.
	/// </summary>
	[global::System.Runtime.InteropServices.ComImport]
	[global::System.Runtime.InteropServices.Guid("FF568D72-35E1-4518-B240-118F334256FE")]
	[global::System.Runtime.InteropServices.TypeLibType(global::System.Runtime.InteropServices.TypeLibTypeFlags.FDual | global::System.Runtime.InteropServices.TypeLibTypeFlags.FNonExtensible | global::System.Runtime.InteropServices.TypeLibTypeFlags.FDispatchable)]
	[global::System.Runtime.InteropServices.ComVisible(true)]
	public interface ICLManager
	{
		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[global::System.Runtime.InteropServices.DispId(1)]
		int DoLicenseCheckout([global::System.Runtime.InteropServices.In] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string licenseEdition, [global::System.Runtime.InteropServices.In] int majorVer, [global::System.Runtime.InteropServices.In] int minorVer, [global::System.Runtime.InteropServices.In] int maintVer, [global::System.Runtime.InteropServices.In] bool startDemo, [global::System.Runtime.InteropServices.In] bool anyDemo);

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[global::System.Runtime.InteropServices.DispId(2)]
		void DoLicenseCheckin([global::System.Runtime.InteropServices.In] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string licenseEdition, [global::System.Runtime.InteropServices.In] int majorVer, [global::System.Runtime.InteropServices.In] int minorVer, [global::System.Runtime.InteropServices.In] int maintVer);

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[global::System.Runtime.InteropServices.DispId(3)]
		void DoAllLicenseCheckin([global::System.Runtime.InteropServices.In] int majorVer, [global::System.Runtime.InteropServices.In] int minorVer, [global::System.Runtime.InteropServices.In] int maintVer);

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[global::System.Runtime.InteropServices.DispId(4)]
		void UpdateLastCheckoutTime();

		[global::System.Runtime.CompilerServices.MethodImpl(global::System.Runtime.CompilerServices.MethodImplOptions.InternalCall)]
		[global::System.Runtime.InteropServices.DispId(5)]
		int GetNumberOfCheckouts([global::System.Runtime.InteropServices.In] [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.BStr)] string licenseEdition, [global::System.Runtime.InteropServices.In] int majorVer, [global::System.Runtime.InteropServices.In] int minorVer, [global::System.Runtime.InteropServices.In] int maintVer);
	}

	/// <summary>
	/// Runs from Years (0) to Milliseconds (6), largest to smallest, so a lower value means a
	/// coarser unit.
	/// </summary>
	internal enum TimeUnit
	{
		Years = 0,
		Months = 1,
		Days = 2,
		Hours = 3,
		Minutes = 4,
		Seconds = 5,
		Milliseconds = 6
	}
}

namespace NationalInstruments.Logging
{
	/// <summary>
	/// Links a NILoggerBase to a MinimumLevel; IsRegistered reports the registration state, and the
	/// interface is IDisposable.
	/// </summary>
	public interface ILoggerRegistration : global::System.IDisposable
	{
		bool IsRegistered { get; }

		NILoggerBase Logger { get; }

		NILogMessageLevel MinimumLevel { get; }
	}

	/// <summary>
	/// Numeric order follows severity from Verbose (0) to Error (3); measured against a
	/// MinimumLevel of Warning (2), only Warning and Error are at or above it.
	/// </summary>
	public enum NILogMessageLevel
	{
		Verbose = 0,
		Info = 1,
		Warning = 2,
		Error = 3
	}
}
