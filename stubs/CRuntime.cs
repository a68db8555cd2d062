// Stand-in for the Windows C runtime that Module1.cs calls: each function hands on to the
// machine's C library.
using System.Runtime.InteropServices;

internal partial class Module1
{
	[DllImport("libc")]
	internal static extern unsafe void* malloc(ulong size);

	[DllImport("libc")]
	internal static extern unsafe void* calloc(ulong count, ulong size);

	[DllImport("libc")]
	internal static extern unsafe void* realloc(void* ptr, ulong size);

	[DllImport("libc")]
	internal static extern unsafe void free(void* ptr);

	[DllImport("libc")]
	internal static extern unsafe int strncmp(sbyte* s1, sbyte* s2, ulong n);

	[DllImport("libc")]
	internal static extern int isupper(int c);

	[DllImport("libc")]
	internal static extern int islower(int c);

	[DllImport("libc")]
	internal static extern int isdigit(int c);

	[DllImport("libc")]
	internal static extern int isspace(int c);

	[DllImport("libc")]
	internal static extern int tolower(int c);

	[DllImport("libc", EntryPoint = "isnan")]
	internal static extern int _isnan(double x);

	[DllImport("libc", EntryPoint = "vsnprintf")]
	private static extern unsafe int vsnprintf(sbyte* buffer, ulong size, sbyte* format, void* va);

	internal unsafe static void* @new(ulong size)
	{
		return Module1.malloc(size);
	}

	internal unsafe static void delete(void* ptr)
	{
		Module1.free(ptr);
	}

	/// <summary>
	/// Callers pass count as _TRUNCATE: at most size - 1 characters and the NUL are written, and
	/// -1 is returned when the output was cut.
	/// </summary>
	internal unsafe static int _vsnprintf_s(sbyte* buffer, ulong size, ulong count, sbyte* format, sbyte* ap)
	{
		int num = Module1.FormatSlots(buffer, size, format, ap);
		if ((ulong)num >= size)
		{
			return -1;
		}
		return num;
	}

	internal unsafe static int _vscprintf(sbyte* format, sbyte* ap)
	{
		return Module1.FormatSlots(null, 0uL, format, ap);
	}

	/// <summary>
	/// ap is a Windows x64 va_list: 8-byte slots, one per argument. A fresh native va_list whose
	/// register areas count as used makes vsnprintf read every argument from those slots.
	/// </summary>
	private unsafe static int FormatSlots(sbyte* buffer, ulong size, sbyte* format, sbyte* ap)
	{
		long* va = stackalloc long[4];
		if (RuntimeInformation.ProcessArchitecture == Architecture.Arm64)
		{
			// {void* stack; void* gr_top; void* vr_top; int gr_offs; int vr_offs}
			va[0] = (long)ap;
			va[1] = 0L;
			va[2] = 0L;
			va[3] = 0L;
		}
		else
		{
			// {uint gp_offset = 48; uint fp_offset = 176; void* overflow_arg_area; void* reg_save_area}
			va[0] = 48L | (176L << 32);
			va[1] = (long)ap;
			va[2] = 0L;
		}
		return Module1.vsnprintf(buffer, size, format, va);
	}
}
