/*
 * Manages the load and unload bookkeeping of a mixed native and managed module, and provides
 * raw-memory helpers and archive routines that the rest of the class builds on. Initialize counts
 * the app domain in, then runs InitializeAppDomain. Before each phase, a message is stored in a
 * GCHandle slot inside the LanguageSupport block, so a failure can be reported with the text of
 * the phase that was running. DomainUnload and Cleanup undo that count, and the last domain to
 * leave also tears down the default domain. The remaining helpers work on native strings, vectors
 * and tree nodes through fixed byte offsets (28-byte strings; vector pointers at 12, 16 and 20),
 * and the archive routines walk directories into a PSAZipper or stream unpacked data to files.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;

internal partial class Module1 {
	/// <summary>
	/// Set to 1 by the first DomainUnload call that gets through its Interlocked.Exchange, so later
	/// calls skip the unload work; InitExitGuard puts it back to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int ExitGuard;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State ExitState;

	[FixedAddressValueType]
	internal static bool RegistrationPending;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State LoadState;

	/// <summary>
	/// While this is zero, DomainUnload does nothing.
	/// </summary>
	[FixedAddressValueType]
	internal static int AppExitHooked;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State UnloadState;

	[FixedAddressValueType]
	internal static CrtImplementationDetails.Progress.State RegisterState;

	/// <summary>
	/// Capacity of the app-domain exit list, in entries; _initatexit_app_domain sets it to 32 for a
	/// 0x80-byte buffer, so each entry takes four bytes.
	/// </summary>
	[FixedAddressValueType]
	internal static uint __exit_list_size_app_domain;

	/// <summary>
	/// Encoded start pointer of the app-domain exit list; _initatexit_app_domain stores it through
	/// _encode_pointer, and at that point it equals the end pointer, meaning the list is empty.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;

	[FixedAddressValueType]
	internal static unsafe delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Raw GCHandle value for the managed token; null means no handle is stored, and
	/// GetManagedTokenHandle then returns null.
	/// </summary>
	[FixedAddressValueType]
	internal static unsafe void* ManagedTokenHandle;

	/// <summary>
	/// Counts EnsureManagedToken calls not yet matched by ReleaseManagedToken; when it returns to
	/// zero, the token is freed.
	/// </summary>
	[FixedAddressValueType]
	internal static int InitRefCount;

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _getFiberPtrId();

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _amsg_exit(int A_0);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void __security_init_cookie();

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void Sleep(uint A_0);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string A_0, Exception A_1);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowModuleLoadException(string A_0);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ReportModuleFailure();

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void ThrowNestedModuleLoadException(Exception A_0, Exception A_1);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void RegisterModuleUninitializer(EventHandler A_0);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _cexit();

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void terminate();

	/// <summary>
	/// ThisCall passes the first pointer argument as the native object the function works on, here
	/// the string under construction.
	/// </summary>
	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.basic_string* ConstructString(std.basic_string* A_0, std.basic_string* A_1);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void DestroyString(std.basic_string* A_0);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* GetStringCStr(std.basic_string* A_0);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* @new(uint A_0);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void delete(void* A_0);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void DeleteArray(void* A_0);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.exception* ConstructException(std.exception* A_0, std.exception* A_1);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void DestroyException(std.exception* A_0);

	/// <summary>
	/// _encode_pointer and _decode_pointer are the CRT pair that hide a stored pointer value; the
	/// exit-list start pointers set in this class go through _encode_pointer.
	/// </summary>
	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _encode_pointer(void* ptr);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _decode_pointer(void* ptr);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void* _encoded_null();

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* pExP);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.basic_string* ConstructString(std.basic_string* A_0);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.basic_string* ConstructString(std.basic_string* A_0, sbyte* A_1);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.istream* ReadStreamItem(std.basic_string* A_0, std.istream* A_1);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.istream* ReadStreamValue(std.basic_string* A_0, std.istream* A_1);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* GetStringBuffer(std.basic_string* A_0, uint A_1);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint GetStringLength(std.basic_string* A_0);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.basic_string* AssignString(std.basic_string* A_0, std.basic_string* A_1);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void AssignStringFrom(std.basic_string* A_0, std.basic_string* A_1);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe sbyte* ExceptionWhat(std.exception* A_0);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.basic_string* ConcatStrings(std.basic_string* A_0, std.basic_string* A_1, sbyte* A_2);

	/// <summary>
	/// Compares at most A_2 characters of two C strings without regard to case, returning a
	/// negative value, zero or a positive value, as the CRT _strnicmp does.
	/// </summary>
	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int _strnicmp(sbyte* A_0, sbyte* A_1, uint A_2);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern void _invalid_parameter_noinfo();

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void __CxxUnregisterExceptionObject(void* A_0, int A_1);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern int __CxxQueryExceptionSize();

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __CxxDetectRethrow(void* A_0);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __CxxRegisterExceptionObject(void* A_0, void* A_1);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int __CxxExceptionFilter(void* A_0, void* A_1, int A_2, void* A_3);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.StdCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe void _CxxThrowException(void* A_0, _s__ThrowInfo* A_1);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.exception* ConstructException(std.exception* A_0);

	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.ThisCall)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe std.exception* ConstructException(std.exception* A_0, sbyte** A_1);

	/// <summary>
	/// Follows the CRT memmove_s contract: destination, destination size in bytes, source, byte
	/// count; overlapping ranges are allowed.
	/// </summary>
	[DllImport("pmm_dotnet_proxy", SetLastError = true, CallingConvention = CallingConvention.Cdecl)]
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	public static extern unsafe int memmove_s(void* A_0, uint A_1, void* A_2, uint A_3);

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeForManagedCode()
	{
		// A reason of uint.MaxValue counts as safe without checking anything else.
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		// Any recorded vcclrit reason other than uint.MaxValue also counts as safe.
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			return true;
		}
		// Otherwise only the reasons 0 and 1 make this false; for example, dllmain reason 2 with
		// vcclrit reason uint.MaxValue returns true.
		return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
	}

	/// <summary>
	/// Ignores the cookie and returns 0; the only other work is GC.KeepAlive on a boxed constant.
	/// </summary>
	internal static unsafe int DoNothing(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsInitialization()
	{
		// True for a non-default domain that has not been initialized, or for the default domain
		// when neither it nor native startup (still __uninitialized) has been set up.
		return (IsNonDefaultDomain() && !AppDomainInitialized) || (IsDefaultDomain() && !DefaultDomainInitialized && __native_startup_state == __enative_startup_state.__uninitialized);
	}

	internal static void InitAppExitHooked()
	{
		AppExitHooked = 0;
	}

	internal static void InitExitGuard()
	{
		ExitGuard = 0;
	}

	internal static void InitRegistrationPending()
	{
		RegistrationPending = false;
	}

	/// <summary>
	/// Each Init*State method resets its progress field to NotPermitted; the Init* methods above
	/// clear the guard and flags to zero or false.
	/// </summary>
	internal static void InitUnloadState()
	{
		UnloadState = CrtImplementationDetails.Progress.State.NotPermitted;
	}

	internal static void InitLoadState()
	{
		LoadState = CrtImplementationDetails.Progress.State.NotPermitted;
	}

	internal static void InitRegisterState()
	{
		RegisterState = CrtImplementationDetails.Progress.State.NotPermitted;
	}

	internal static void InitExitState()
	{
		ExitState = CrtImplementationDetails.Progress.State.NotPermitted;
	}

	internal static unsafe void InitializeDefaultAppDomain(CrtImplementationDetails.LanguageSupport* support)
	{
		// The slot message is replaced before InitializeNative runs, so if that call throws,
		// Initialize's catch passes this text to ThrowModuleLoadException.
		SetSlotString((HandleSlot*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		InitializeNative();
	}

	[DebuggerStepThrough]
	internal static unsafe void InitializeUninitializer(CrtImplementationDetails.LanguageSupport* support)
	{
		// DomainUnload is the handler that runs the unload path once the runtime raises the
		// registered event.
		SetSlotString((HandleSlot*)support, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(new EventHandler(DomainUnload));
	}

	internal static void UninitializeAppDomain()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the exit callback and clears the domain flags; the cookie is not read, and the return
	/// value is 0.
	/// </summary>
	internal static unsafe int UninitializeDefaultDomain(void* cookie)
	{
		_exit_callback();
		AppDomainInitialized = false;
		// The CRT is shut down with _cexit, and the startup state reset, only when this module
		// performed the native startup, so native state set up elsewhere is left alone.
		if (NativeInitializedHere)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			NativeInitializedHere = false;
		}
		DefaultDomainInitialized = false;
		return 0;
	}

	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void DomainUnload(object source, EventArgs arguments)
	{
		// Both conditions must hold: the exit hook must be set, and this must be the first caller
		// to swap ExitGuard from 0 to 1. Any later or concurrent call does nothing.
		if (AppExitHooked != 0 && Interlocked.Exchange(ref ExitGuard, 1) == 0)
		{
			// The flag is taken before the app callback runs. For example, a count of 2 drops to 1
			// and only the app callback runs; a count of 1 drops to 0 and the default domain is
			// also uninitialized.
			bool flag = Interlocked.Decrement(ref InitializedAppDomainCount) == 0;
			_app_exit_callback();
			if (flag)
			{
				DoUninitializeDefaultDomain();
			}
		}
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal static unsafe void Cleanup(CrtImplementationDetails.LanguageSupport* support, Exception innerException)
	{
		try
		{
			bool flag = Interlocked.Decrement(ref InitializedAppDomainCount) == 0;
			UninitializeAppDomain();
			if (flag)
			{
				DoUninitializeDefaultDomain();
			}
		}
		catch (Exception iexception)
		{
			ThrowNestedModuleLoadException(innerException, iexception);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	internal static unsafe void Initialize(CrtImplementationDetails.LanguageSupport* support)
	{
		bool flag = false;
		// The increment and the flag are set inside the finally of an empty try in a constrained
		// region, so the two happen together. This lets the catch rely on the flag to know whether
		// Cleanup has a count to give back.
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetSlotString((HandleSlot*)support, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref InitializedAppDomainCount);
				flag = true;
			}
			// Later phases may overwrite the slot message, so the error reported below names the
			// last phase that started.
			InitializeAppDomain(support);
		}
		catch (Exception ex)
		{
			if (flag)
			{
				Cleanup(support, ex);
			}
			// Cleanup runs first, so the domain count is back down before the load exception
			// leaves this method.
			ThrowModuleLoadException(GetSlotString((HandleSlot*)support), ex);
		}
		catch
		{
			if (flag)
			{
				Cleanup(support, null);
			}
			ThrowModuleLoadException(GetSlotString((HandleSlot*)support), null);
		}
	}

	/// <summary>
	/// Allocates the GCHandle slot stored at the start of the support block; this must happen
	/// before any Set/GetSlotString call on it.
	/// </summary>
	internal static unsafe CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(CrtImplementationDetails.LanguageSupport* support)
	{
		AllocateSlot((HandleSlot*)support);
		return support;
	}

	internal static unsafe void DestroyLanguageSupport(CrtImplementationDetails.LanguageSupport* support)
	{
		FreeSlot((HandleSlot*)support);
	}

	[DebuggerStepThrough]
	internal static unsafe HandleSlot* AllocateSlot(HandleSlot* slot)
	{
		// A normal GCHandle with a null target; its IntPtr value is stored in the slot's first
		// pointer-sized word.
		IntPtr handle = (IntPtr)GCHandle.Alloc(null);
		*(void**)slot = handle.ToPointer();
		return slot;
	}

	[DebuggerStepThrough]
	internal static unsafe void FreeSlot(HandleSlot* slot)
	{
		// Frees the handle and nulls the stored word, so the slot no longer refers to a handle.
		IntPtr handle = new IntPtr(*(void**)slot);
		GCHandle gcHandle = (GCHandle)handle;
		gcHandle.Free();
		*(void**)slot = null;
	}

	[DebuggerStepThrough]
	internal static unsafe HandleSlot* SetSlotString(HandleSlot* slot, string message)
	{
		IntPtr handle = new IntPtr(*(void**)slot);
		GCHandle gcHandle = (GCHandle)handle;
		// Replaces the handle's target; the earlier message becomes collectable.
		gcHandle.Target = message;
		return slot;
	}

	internal static unsafe string GetSlotString(HandleSlot* slot)
	{
		IntPtr handle = new IntPtr(*(void**)slot);
		GCHandle gcHandle = (GCHandle)handle;
		// Returns null when no message has been set since AllocateSlot.
		return (string)gcHandle.Target;
	}

	internal static unsafe sbyte* LogicErrorWhat(std.logic_error* error)
	{
		// The message string sits 12 bytes into the logic_error object; its C string is returned
		// directly, not a copy.
		return GetStringCStr((std.basic_string*)((nint)error + 12));
	}

	[DebuggerStepThrough]
	internal static unsafe ValueType GetManagedTokenHandle()
	{
		if (ManagedTokenHandle != null)
		{
			return GCHandle.FromIntPtr(new IntPtr(ManagedTokenHandle));
		}
		return null;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool HasManagedToken()
	{
		return GetManagedToken() != null;
	}

	[DebuggerStepThrough]
	internal static unsafe void EnsureManagedToken()
	{
		// On first use, a fresh object becomes the token and the count restarts at 0. The
		// increment below then leaves it at 1, and each further call adds one.
		if (!HasManagedToken())
		{
			object value = new object();
			ManagedTokenHandle = null;
			SetManagedToken(value);
			InitRefCount = 0;
		}
		InitRefCount = InitRefCount + 1;
	}

	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AcquireManagedToken()
	{
		EnsureManagedToken();
		return HasManagedToken();
	}

	[DebuggerStepThrough]
	internal static void ReleaseManagedToken()
	{
		// Must pair with a prior EnsureManagedToken. For example, two acquires followed by two
		// releases take the count 2, 1, 0, and the token is freed on the second release.
		InitRefCount = InitRefCount - 1;
		if (InitRefCount == 0)
		{
			FreeManagedToken();
		}
	}

	[DebuggerStepThrough]
	internal static unsafe int _initatexit_m()
	{
		int result = 0;
		if (AcquireManagedToken())
		{
			// Allocates 0x80 bytes from the unmanaged heap; the list begins empty (begin equals
			// end) with room for 32 entries.
			__onexitbegin_m = (delegate*<void>*)_encode_pointer(Marshal.AllocHGlobal(0x80).ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size_m = 32u;
			// Returns 1 only when the token was acquired; otherwise nothing is allocated and 0 is
			// returned.
			result = 1;
		}
		return result;
	}

	[DebuggerStepThrough]
	internal static unsafe int _initatexit_app_domain()
	{
		if (AcquireManagedToken())
		{
			__onexitbegin_app_domain = (delegate*<void>*)_encode_pointer(Marshal.AllocHGlobal(0x80).ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32u;
		}
		// Unlike _initatexit_m, this returns 1 even when the token could not be acquired and no
		// list was allocated.
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
	}

	[DebuggerStepThrough]
	internal static unsafe delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = GetThisModuleHandle();
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)(void*)methodToken);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}

	/// <summary>
	/// The body is empty, so calls such as the one in ConstructStringAt release nothing.
	/// </summary>
	internal static unsafe void delete(void* ptr, void* place)
	{
	}

	internal static unsafe void DestroyWrongArchiveException(zalnotor.pmm_dotnet_proxy.WrongArchiveException* exception)
	{
		// Runs the std.exception destructor on the object; the memory itself is not freed here.
		DestroyException((std.exception*)exception);
	}

	internal static unsafe void DestroyExtractPathTooLongException(zalnotor.pmm_dotnet_proxy.ExtractPathTooLongException* exception)
	{
		DestroyException((std.exception*)exception);
	}

	internal static unsafe zalnotor.pmm_dotnet_proxy.Archiver* AssignArchiver(zalnotor.pmm_dotnet_proxy.Archiver* target, zalnotor.pmm_dotnet_proxy.Archiver* source)
	{
		// Returns target without reading source or changing target.
		return target;
	}

	/// <summary>
	/// NoCompression and BestCompression map to their counterparts; BestSpeed and any other value
	/// map to BEST_SPEED.
	/// </summary>
	internal static psacontentfile.CompressionLevel ConvertCompressionLevel(zalnotor.pmm_dotnet_proxy.CompressionLevel level)
	{
		if (level != zalnotor.pmm_dotnet_proxy.CompressionLevel.NoCompression)
		{
			if (level != zalnotor.pmm_dotnet_proxy.CompressionLevel.BestSpeed)
			{
				if (level != zalnotor.pmm_dotnet_proxy.CompressionLevel.BestCompression)
				{
					return psacontentfile.CompressionLevel.BEST_SPEED;
				}
				return psacontentfile.CompressionLevel.BEST_COMPRESSION;
			}
			return psacontentfile.CompressionLevel.BEST_SPEED;
		}
		return psacontentfile.CompressionLevel.NO_COMPRESSION;
	}

	internal static void AddDirectoryToZip(psacontentfile.PSAZipper zip, string dir, string prefix)
	{
		// A non-empty prefix first gets its own directory entry. A null or empty prefix becomes
		// "", so Path.Combine("", name) yields just name and the files land at the archive root.
		if (!String.IsNullOrEmpty(prefix))
		{
			zip.addDirToZip(prefix, dir);
		}
		else
		{
			prefix = "";
		}
		// Files at this level are added first, then each subdirectory is recursed with the prefix
		// extended. For example, dir C:\a holding x.txt and folder b with prefix p gives entries
		// p, p\x.txt, then recursion on C:\a\b with prefix p\b.
		string[] files = Directory.GetFiles(dir);
		for (int num = 0; num < files.Length; num++)
		{
			string fileName = Path.GetFileName(files[num]);
			zip.addFileToZip(Path.Combine(prefix, fileName), Path.Combine(dir, fileName));
		}
		string[] directories = Directory.GetDirectories(dir);
		for (int num = 0; num < directories.Length; num++)
		{
			AddDirectoryToZip(zip, Path.Combine(dir, Path.GetFileName(directories[num])), Path.Combine(prefix, Path.GetFileName(directories[num])));
		}
	}

	internal static void AddItemToZip(psacontentfile.PSAZipper zip, string path, string item_path)
	{
		// item_path is relative to path and becomes the entry name; a directory is added
		// recursively under that name, and anything else is added as a single file.
		String text = Path.Combine(path, item_path);
		if (Directory.Exists(text))
		{
			AddDirectoryToZip(zip, text, item_path);
		}
		else
		{
			zip.addFileToZip(item_path, text);
		}
	}

	internal static void ExtractToFile(psacontentfile.IPSAUnpacker zip, string filePath)
	{
		// FileMode.Create replaces any existing file at filePath.
		FileStream fileStream = new FileStream(filePath, FileMode.Create);
		try
		{
			byte[] array = new byte[0x400];
			while (true)
			{
				// Reads 1024-byte chunks until read returns zero or a negative value; only the
				// count returned is written, so a final short chunk is not padded.
				long num = zip.read(array);
				if (num <= 0)
				{
					break;
				}
				fileStream.Write(array, 0, (int)num);
			}
		}
		finally
		{
			// The stream is closed even when read or Write throws.
			fileStream.Close();
		}
	}

	internal static psacontentfile.IPSAUnpacker CreateUnpacker(zalnotor.pmm_dotnet_proxy.ArchiveFormat format)
	{
		// Tar and TarGz both use PSAUnTar, with true for TarGz and false for Tar; any other format
		// throws ArgumentException.
		if (format != zalnotor.pmm_dotnet_proxy.ArchiveFormat.Zip)
		{
			if (format != zalnotor.pmm_dotnet_proxy.ArchiveFormat.Tar)
			{
				if (format != zalnotor.pmm_dotnet_proxy.ArchiveFormat.TarGz)
				{
					throw new ArgumentException("Unexpected archive format");
				}
				return new psacontentfile.PSAUnTar(true);
			}
			return new psacontentfile.PSAUnTar(false);
		}
		return new psacontentfile.PSAUnZipper();
	}

	internal static unsafe void UnpackZip(std.basic_string* path, std.vector* files, std.basic_string* destination, std.vector* unpackedFiles, std.vector* includedItems, std.vector* excludedItems)
	{
		UnpackArchives(path, files, destination, zalnotor.pmm_dotnet_proxy.ArchiveFormat.Zip, unpackedFiles, includedItems, excludedItems);
	}

	internal static unsafe std.vector* AssignVector(std.vector* target, std.vector* right)
	{
		// Self-assignment changes nothing. Offsets 12, 16 and 20 hold the first, last and
		// end-of-storage pointers, and elements are 28 bytes apart.
		if (target != right)
		{
			std.basic_string* rightFirst = *(std.basic_string**)((nint)right + 12);
			std.basic_string* rightLast = *(std.basic_string**)((nint)right + 16);
			int count = (int)(((nint)rightLast - (nint)rightFirst) / 28);
			// An empty source clears the target but keeps nothing of its contents.
			if (count == 0)
			{
				ClearVector(target);
			}
			else
			{
				std.basic_string* first = *(std.basic_string**)((nint)target + 12);
				std.basic_string* last = *(std.basic_string**)((nint)target + 16);
				int size = (int)(((nint)last - (nint)first) / 28);
				// When the target already holds enough elements, the source is assigned over them
				// and the surplus is destroyed. For example, a target of 5 and a source of 3
				// assigns 3, destroys 2, and sets last to first + 84.
				if ((uint)count <= (uint)size)
				{
					std.basic_string* newLast = CopyStrings(rightFirst, rightLast, first);
					std.basic_string* oldLast = *(std.basic_string**)((nint)target + 16);
					std.basic_string* ptr = newLast;
					while (ptr != oldLast)
					{
						DestroyString(ptr);
						ptr = (std.basic_string*)((nint)ptr + 28);
					}
					*(std.basic_string**)((nint)target + 16) = (std.basic_string*)((nint)(*(std.basic_string**)((nint)target + 12)) + (nint)count * 28);
				}
				else
				{
					int capacity;
					if (first == null)
					{
						capacity = 0;
					}
					else
					{
						capacity = (int)(((nint)(*(std.basic_string**)((nint)target + 20)) - (nint)first) / 28);
					}
					// When the capacity suffices but the size does not, the first size elements
					// are assigned over existing ones and the rest are copy-constructed into raw
					// space. For example, size 2, capacity 4 and count 3 assigns 2 and constructs
					// 1.
					if ((uint)count <= (uint)capacity)
					{
						std.basic_string* middle = (std.basic_string*)((nint)rightFirst + (nint)size * 28);
						CopyStrings(rightFirst, middle, first);
						*(std.basic_string**)((nint)target + 16) = CopyConstructStrings(target, middle, rightLast, last);
					}
					else
					{
						// Otherwise all elements are destroyed, the old buffer is freed, and fresh
						// storage for exactly count elements is filled by copy-construction.
						if (first != null)
						{
							std.basic_string* ptr = first;
							while (ptr != last)
							{
								DestroyString(ptr);
								ptr = (std.basic_string*)((nint)ptr + 28);
							}
							delete(*(void**)((nint)target + 12));
						}
						if (BuyStorage(target, (uint)count))
						{
							*(std.basic_string**)((nint)target + 16) = CopyConstructStrings(target, rightFirst, rightLast, *(std.basic_string**)((nint)target + 12));
						}
					}
				}
			}
		}
		return target;
	}

	internal static unsafe std.vector.iterator* VectorBegin(std.vector* vector, std.vector.iterator* iterator)
	{
		std.basic_string* first = *(std.basic_string**)((nint)vector + 12);
		*(int*)iterator = 0;
		// A first pointer beyond last reports an invalid parameter through
		// _invalid_parameter_noinfo.
		if (first > *(std.basic_string**)((nint)vector + 16))
		{
			_invalid_parameter_noinfo();
		}
		*(int*)iterator = *(int*)vector;
		*(std.basic_string**)((nint)iterator + 4) = first;
		return iterator;
	}

	internal static unsafe std.vector.iterator* VectorEnd(std.vector* vector, std.vector.iterator* iterator)
	{
		std.basic_string* last = *(std.basic_string**)((nint)vector + 16);
		*(int*)iterator = 0;
		if (*(std.basic_string**)((nint)vector + 12) > last)
		{
			_invalid_parameter_noinfo();
		}
		*(int*)iterator = *(int*)vector;
		*(std.basic_string**)((nint)iterator + 4) = last;
		return iterator;
	}

	internal static unsafe std.tree.const_iterator* MakeHeadIterator(std.tree* tree, std.tree.const_iterator* iterator)
	{
		*(int*)((nint)iterator + 4) = *(int*)((nint)tree + 24);
		*(int*)iterator = *(int*)tree;
		return iterator;
	}

	internal static unsafe std.tree.const_iterator* IncrementIterator(std.tree.const_iterator* iterator)
	{
		MoveToNextNode(iterator);
		return iterator;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IteratorsDiffer(std.tree.const_iterator* left, std.tree.const_iterator* right)
	{
		int container = *(int*)left;
		// Both iterators must carry the same non-zero container word, or _invalid_parameter_noinfo
		// is called before the positions are compared.
		if (container == 0 || container != *(int*)right)
		{
			_invalid_parameter_noinfo();
		}
		return *(int*)((nint)left + 4) != *(int*)((nint)right + 4);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool VectorIteratorsDiffer(std.vector.iterator* left, std.vector.iterator* right)
	{
		int container = *(int*)left;
		if (container == 0 || container != *(int*)right)
		{
			_invalid_parameter_noinfo();
		}
		return *(int*)((nint)left + 4) != *(int*)((nint)right + 4);
	}

	internal static unsafe void ReleaseStorage(std.aj* storage)
	{
		delete(*(void**)storage);
	}

	internal static unsafe void ReleaseStorage(std.ak* storage)
	{
		delete(*(void**)storage);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool BuyStorage(std.vector* vector, uint capacity)
	{
		*(int*)((nint)vector + 12) = 0;
		*(int*)((nint)vector + 16) = 0;
		*(int*)((nint)vector + 20) = 0;
		if (capacity == 0u)
		{
			return false;
		}
		// A request above 153391689 elements goes to ThrowVectorTooLong instead of being
		// allocated.
		if (153391689u < capacity)
		{
			ThrowVectorTooLong();
		}
		// Allocates through the allocator at offset 8; first and last both start at the new block,
		// and the end lies capacity × 28 bytes on, so capacity 3 gives ptr + 84.
		std.basic_string* ptr = AllocateStrings((NativeHandle*)((nint)vector + 8), capacity);
		*(std.basic_string**)((nint)vector + 12) = ptr;
		*(std.basic_string**)((nint)vector + 16) = ptr;
		*(std.basic_string**)((nint)vector + 20) = (std.basic_string*)((nint)ptr + (int)capacity * 28);
		return true;
	}

	/// <summary>
	/// Destroys each string in [first, last); the vector argument is not read, and an empty range
	/// does nothing.
	/// </summary>
	internal static unsafe void DestroyRange(std.vector* vector, std.basic_string* first, std.basic_string* last)
	{
		std.basic_string* ptr = first;
		if (first != last)
		{
			do
			{
				DestroyString(ptr);
				ptr = (std.basic_string*)((nint)ptr + 28);
			}
			while (ptr != last);
		}
	}

	internal static unsafe void TidyVector(std.vector* vector)
	{
		std.basic_string* first = *(std.basic_string**)((nint)vector + 12);
		// With a null first pointer, nothing is destroyed or freed and only the three pointers are
		// zeroed.
		if (first != null)
		{
			std.basic_string* last = *(std.basic_string**)((nint)vector + 16);
			std.basic_string* ptr = first;
			while (ptr != last)
			{
				DestroyString(ptr);
				ptr = (std.basic_string*)((nint)ptr + 28);
			}
			delete(*(void**)((nint)vector + 12));
		}
		*(int*)((nint)vector + 12) = 0;
		*(int*)((nint)vector + 16) = 0;
		*(int*)((nint)vector + 20) = 0;
	}

	/// <summary>
	/// The count is ignored; the whole block is released with one delete.
	/// </summary>
	internal static unsafe void DeallocateStrings(NativeHandle* allocator, std.basic_string* ptr, uint count)
	{
		delete(ptr);
	}

	/// <summary>
	/// Writes *value into count consecutive longs and returns the address just past them. For
	/// example, count 3 returns ptr + 24, and count 0 returns ptr unchanged.
	/// </summary>
	internal static unsafe long* FillLongs(std.ae* allocator, long* ptr, uint count, long* value)
	{
		uint remaining = count;
		long* current = ptr;
		while (remaining > 0u)
		{
			*current = *value;
			remaining = remaining - 1u;
			current = (long*)((nint)current + 8);
		}
		return (long*)((nint)ptr + (int)(count * 8u));
	}

	/// <summary>
	/// Node layout as used here: left at 0, parent at 4, right at 8, a color byte at 68 and a
	/// nil-flag byte at 69.
	/// </summary>
	internal static unsafe sbyte* NodeIsNil(std.tree._Node* node)
	{
		return (sbyte*)((nint)node + 69);
	}

	internal static unsafe std.tree._Node** NodeLeft(std.tree._Node* node)
	{
		return (std.tree._Node**)node;
	}

	internal static unsafe std.tree._Node** NodeParent(std.tree._Node* node)
	{
		return (std.tree._Node**)((nint)node + 4);
	}

	internal static unsafe std.tree._Node** NodeRight(std.tree._Node* node)
	{
		return (std.tree._Node**)((nint)node + 8);
	}

	internal static unsafe void FreeNode(std.node_allocator* allocator, std.tree._Node* node, uint count)
	{
		delete(node);
	}

	internal static unsafe std.tree._Node** TreeRoot(std.tree* tree)
	{
		// The root is read from the parent slot (offset 4) of the head node stored at tree + 24.
		return (std.tree._Node**)((nint)(*(std.tree._Node**)((nint)tree + 24)) + 4);
	}

	internal static unsafe void DeallocateLongs(std.ap* allocator, long* ptr, uint count)
	{
		delete(ptr);
	}

	internal static unsafe sbyte* NodeColor(std.tree._Node* node)
	{
		return (sbyte*)((nint)node + 68);
	}

	internal static unsafe std.basic_string* CopyStrings(std.basic_string* first, std.basic_string* last, std.basic_string* dest)
	{
		// The result is dest plus the element count times 28 and is computed before copying. For
		// example, 2 elements return dest + 56, and an empty range returns dest.
		std.basic_string* result = (std.basic_string*)(((nint)last - (nint)first) / 28 * 28 + (nint)dest);
		std.basic_string* ptr = first;
		if (first != last)
		{
			// The offset between destination and source is computed once, so each destination
			// address is the source address plus that offset.
			nint offset = (nint)dest - (nint)first;
			do
			{
				AssignString((std.basic_string*)(offset + (nint)ptr), ptr);
				ptr = (std.basic_string*)((nint)ptr + 28);
			}
			while (ptr != last);
		}
		return result;
	}

	internal static unsafe std.basic_string* CopyStringsBackward(std.basic_string* first, std.basic_string* last, std.basic_string* dest)
	{
		// Here dest marks the end of the destination, and the result is its start. Copying from
		// the last element down lets the destination overlap the upper part of the source.
		std.basic_string* result = (std.basic_string*)((nint)dest - ((nint)last - (nint)first) / 28 * 28);
		std.basic_string* ptr = last;
		if (first != last)
		{
			nint offset = (nint)dest - (nint)last;
			do
			{
				// The pointer steps back before each assignment, so last itself is never read.
				ptr = (std.basic_string*)((nint)ptr - 28);
				AssignStringFrom((std.basic_string*)(offset + (nint)ptr), ptr);
			}
			while (ptr != first);
		}
		return result;
	}

	internal static unsafe long* CopyLongs(std.ae* allocator, long* first, long* last, long* ptr)
	{
		// Converts the pointer distance to a count of 8-byte values, then back to bytes for
		// memmove_s; an empty range skips the call but still returns ptr.
		uint count = (uint)(((nint)last - (nint)first) >> 3);
		int byteCount = (int)count * 8;
		nint end = byteCount + (nint)ptr;
		if (count > 0u)
		{
			memmove_s(ptr, (uint)byteCount, first, (uint)byteCount);
		}
		return (long*)end;
	}

	internal static unsafe long* CopyLongsBackward(long* first, long* last, long* dest)
	{
		int count = (int)(((nint)last - (nint)first) >> 3);
		int byteCount = count * 8;
		// dest is the end of the destination; the returned start is dest minus the byte count, and
		// memmove_s copies the whole block forward from there.
		long* result = (long*)((nint)dest - byteCount);
		if (count > 0)
		{
			memmove_s(result, (uint)byteCount, first, (uint)byteCount);
		}
		return result;
	}

	internal static unsafe void SwapBytes(sbyte* left, sbyte* right)
	{
		// When both arguments point to the same byte, nothing is written.
		if (left != right)
		{
			sbyte value = *left;
			*left = *right;
			*right = value;
		}
	}

	internal static unsafe void ConstructStringAt(NativeHandle* allocator, std.basic_string* ptr, std.basic_string* value)
	{
		bool constructed = false;
		try
		{
			// A null ptr skips construction but still counts as done, so the finally does nothing.
			if (ptr != null)
			{
				ConstructString(ptr, value);
			}
			constructed = true;
		}
		finally
		{
			// Reached only when ConstructString throws, in which case delete(ptr, ptr) is called
			// before the exception continues.
			if (!constructed)
			{
				delete(ptr, ptr);
			}
		}
	}

	internal static unsafe string ToManagedString(std.basic_string* str)
	{
		// Reads the native C string and converts it with the ANSI code page into a new managed
		// string; the native string is left unchanged.
		return Marshal.PtrToStringAnsi(new IntPtr(GetStringCStr(str)));
	}
}
