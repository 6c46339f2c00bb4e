using System;
using System.IO;
using System.Runtime.InteropServices;

internal partial class Module1 {
	// uint.MaxValue: the loader has not reported a reason.
	internal static uint __native_dllmain_reason = uint.MaxValue;

	internal static uint __native_vcclrit_reason = uint.MaxValue;

	internal static __enative_startup_state __native_startup_state;

	// Set once this appdomain is initialized.
	internal static bool AppDomainInitialized;

	// Set once the default appdomain is initialized.
	internal static bool DefaultDomainInitialized;

	// The number of initialized appdomains.
	internal static int InitializedAppDomainCount;

	// Set when the native start-up ran here, so that unloading runs _cexit.
	internal static bool NativeInitializedHere;

	// The process exit list: its capacity, its encoded start and its encoded end.
	internal static uint __exit_list_size_m;

	internal static unsafe delegate*<void>* __onexitbegin_m;

	internal static unsafe delegate*<void>* __onexitend_m;

	internal static bool IsNonDefaultDomain()
	{
		return !IsDefaultDomain();
	}

	internal static bool IsDefaultDomain()
	{
		return AppDomain.CurrentDomain.IsDefaultAppDomain();
	}

	internal static void InitializeNative()
	{
		if (__native_startup_state == __enative_startup_state.__uninitialized)
		{
			__native_startup_state = __enative_startup_state.__initializing;
			_initatexit_m();
			__native_startup_state = __enative_startup_state.__initialized;
			NativeInitializedHere = true;
		}
		DefaultDomainInitialized = true;
	}

	internal static unsafe void InitializeAppDomain(CrtImplementationDetails.LanguageSupport* support)
	{
		if (!NeedsInitialization())
		{
			return;
		}
		if (IsDefaultDomain() && !DefaultDomainInitialized)
		{
			InitializeDefaultAppDomain(support);
		}
		_initatexit_app_domain();
		AppDomainInitialized = true;
		InitializeUninitializer(support);
		AppExitHooked = 1;
	}

	internal static unsafe void DoUninitializeDefaultDomain()
	{
		UninitializeDefaultDomain(null);
	}

	internal static unsafe void SetManagedToken(object value)
	{
		ManagedTokenHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
	}

	internal static ValueType GetManagedToken()
	{
		return GetManagedTokenHandle();
	}

	internal static unsafe void FreeManagedToken()
	{
		if (ManagedTokenHandle != null)
		{
			GCHandle.FromIntPtr(new IntPtr(ManagedTokenHandle)).Free();
			ManagedTokenHandle = null;
		}
	}

	internal static unsafe void _app_exit_callback()
	{
		RunExitList(ref __onexitbegin_app_domain, ref __onexitend_app_domain);
	}

	internal static unsafe void _exit_callback()
	{
		RunExitList(ref __onexitbegin_m, ref __onexitend_m);
	}

	// Calls the encoded function pointers of an exit list, last registered first, then frees it.
	internal static unsafe void RunExitList(ref delegate*<void>* begin, ref delegate*<void>* end)
	{
		if (begin == null)
		{
			return;
		}
		delegate*<void>* first = (delegate*<void>*)_decode_pointer(begin);
		delegate*<void>* last = (delegate*<void>*)_decode_pointer(end);
		while (--last >= first)
		{
			delegate*<void> callback = (delegate*<void>)_decode_pointer(*last);
			if (callback != null)
			{
				callback();
			}
		}
		Marshal.FreeHGlobal(new IntPtr(first));
		begin = null;
		end = null;
	}

	// Unpacks each archive of files (names in the folder path) into destination, keeping the entries
	// that lie under an included item (all when none is given) and under no excluded item; the names
	// of the unpacked files are appended to unpackedFiles.
	internal static unsafe void UnpackArchives(std.basic_string* path, std.vector* files, std.basic_string* destination, zalnotor.pmm_dotnet_proxy.ArchiveFormat format, std.vector* unpackedFiles, std.vector* includedItems, std.vector* excludedItems)
	{
		string folder = ToManagedString(path);
		string target = ToManagedString(destination);
		string[] included = ReadVector(includedItems);
		string[] excluded = ReadVector(excludedItems);
		foreach (string file in ReadVector(files))
		{
			psacontentfile.IPSAUnpacker unpacker = CreateUnpacker(format);
			unpacker.open(Path.Combine(folder, file));
			try
			{
				string name;
				while ((name = unpacker.nextEntry()) != null)
				{
					string entry = name;
					if ((included.Length > 0 && !Array.Exists(included, item => IsUnder(entry, item))) || Array.Exists(excluded, item => IsUnder(entry, item)))
					{
						continue;
					}
					string filePath = Path.Combine(target, entry);
					if (unpacker.isDirectory())
					{
						Directory.CreateDirectory(filePath);
						continue;
					}
					Directory.CreateDirectory(Path.GetDirectoryName(filePath));
					ExtractToFile(unpacker, filePath);
					PushString(unpackedFiles, entry);
				}
			}
			finally
			{
				unpacker.close();
			}
		}
	}

	internal static bool IsUnder(string name, string item)
	{
		string trimmed = item.TrimEnd('/', '\\');
		return name.TrimEnd('/', '\\') == trimmed || name.StartsWith(trimmed + "/") || name.StartsWith(trimmed + "\\");
	}

	internal static unsafe string[] ReadVector(std.vector* vector)
	{
		std.basic_string* first = *(std.basic_string**)((nint)vector + 12);
		std.basic_string* last = *(std.basic_string**)((nint)vector + 16);
		string[] result = new string[((nint)last - (nint)first) / 28];
		for (int index = 0; index < result.Length; index++)
		{
			result[index] = ToManagedString((std.basic_string*)((nint)first + index * 28));
		}
		return result;
	}

	// Appends a copy of value to the vector, doubling its storage when it is full.
	internal static unsafe void PushString(std.vector* vector, string value)
	{
		std.basic_string* last = *(std.basic_string**)((nint)vector + 16);
		if (last == *(std.basic_string**)((nint)vector + 20))
		{
			std.basic_string* first = *(std.basic_string**)((nint)vector + 12);
			uint size = (uint)(((nint)last - (nint)first) / 28);
			uint capacity = size == 0u ? 1u : size * 2u;
			if (153391689u < capacity)
			{
				ThrowVectorTooLong();
			}
			std.basic_string* storage = AllocateStrings((NativeHandle*)((nint)vector + 8), capacity);
			last = CopyConstructStrings(vector, first, last, storage);
			TidyVector(vector);
			*(std.basic_string**)((nint)vector + 12) = storage;
			*(std.basic_string**)((nint)vector + 20) = (std.basic_string*)((nint)storage + (nint)capacity * 28);
		}
		IntPtr text = Marshal.StringToHGlobalAnsi(value);
		try
		{
			ConstructString(last, (sbyte*)text.ToPointer());
		}
		finally
		{
			Marshal.FreeHGlobal(text);
		}
		*(std.basic_string**)((nint)vector + 16) = (std.basic_string*)((nint)last + 28);
	}

	// Empties the vector and keeps its storage.
	internal static unsafe void ClearVector(std.vector* vector)
	{
		std.basic_string* first = *(std.basic_string**)((nint)vector + 12);
		DestroyRange(vector, first, *(std.basic_string**)((nint)vector + 16));
		*(std.basic_string**)((nint)vector + 16) = first;
	}

	// Moves a tree iterator to the next node in order.
	internal static unsafe void MoveToNextNode(std.tree.const_iterator* iterator)
	{
		std.tree._Node* node = *(std.tree._Node**)((nint)iterator + 4);
		if (*NodeIsNil(node) != 0)
		{
			_invalid_parameter_noinfo();
			return;
		}
		std.tree._Node* next = *NodeRight(node);
		if (*NodeIsNil(next) == 0)
		{
			while (*NodeIsNil(*NodeLeft(next)) == 0)
			{
				next = *NodeLeft(next);
			}
		}
		else
		{
			while (*NodeIsNil(next = *NodeParent(node)) == 0 && node == *NodeRight(next))
			{
				node = next;
			}
		}
		*(std.tree._Node**)((nint)iterator + 4) = next;
	}

	internal static void ThrowVectorTooLong()
	{
		throw new InvalidOperationException("vector<T> too long");
	}

	internal static unsafe std.basic_string* AllocateStrings(NativeHandle* allocator, uint count)
	{
		return (std.basic_string*)@new(count * 28u);
	}

	// Copies [first, last) into the raw storage at dest and returns the end of the copies.
	internal static unsafe std.basic_string* CopyConstructStrings(std.vector* vector, std.basic_string* first, std.basic_string* last, std.basic_string* dest)
	{
		for (; first != last; first = (std.basic_string*)((nint)first + 28), dest = (std.basic_string*)((nint)dest + 28))
		{
			ConstructStringAt((NativeHandle*)((nint)vector + 8), dest, first);
		}
		return dest;
	}
}
