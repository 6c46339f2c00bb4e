// Native types of the module, opaque to the managed side: it only passes pointers to them.
namespace std
{
	internal struct basic_string { }
	/// <summary>
	/// Only pointers to it are passed; PushString, ReadVector and ClearVector reach its fields
	/// through fixed byte offsets.
	/// </summary>
	internal struct vector
	{
		internal struct iterator { }
	}
	internal struct tree
	{
		internal struct const_iterator { }
		internal struct _Node { }
	}
	internal struct istream { }
	internal struct exception { }
	internal struct logic_error { }
	internal struct ae { }
	internal struct aj { }
	internal struct ak { }
	internal struct node_allocator { }
	internal struct ap { }
}

namespace CrtImplementationDetails
{
	internal struct LanguageSupport { }

	internal class ThisModule { }

	internal static class Progress
	{
		internal enum State { NotPermitted, Started, Finished }
	}
}

namespace zalnotor.pmm_dotnet_proxy
{
	internal struct WrongArchiveException { }

	internal struct ExtractPathTooLongException { }

	internal struct Archiver { }

	/// <summary>
	/// Program turns this into the zipper's own level through Module1.ConvertCompressionLevel.
	/// </summary>
	internal enum CompressionLevel { NoCompression, BestSpeed, BestCompression }

	/// <summary>
	/// CreateUnpacker takes this to choose which unpacker to create.
	/// </summary>
	internal enum ArchiveFormat { Zip, Tar, TarGz }
}

internal struct HandleSlot { }

internal struct NativeHandle { }

internal struct _EXCEPTION_POINTERS { }

internal struct _s__ThrowInfo { }

/// <summary>
/// InitializeNative moves from __uninitialized to __initializing and then to __initialized, and it
/// does so only when the state is still __uninitialized.
/// </summary>
internal enum __enative_startup_state { __uninitialized, __initializing, __initialized }
