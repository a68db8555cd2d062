using System.Runtime.InteropServices;

// A surface's diffuse layer: its first 8 bytes hold the double that ReadDouble and WriteDouble reach.
internal struct cxxSurfDL
{
	internal double value;
}

internal unsafe struct _generic_N_Vector
{
	internal void* content;
}

internal unsafe struct Phreeqc
{
	internal PHRQ_io* io;
	// Nonzero suppresses the echo of checked input lines (returned by ire).
	internal int quiet;
}

internal unsafe struct PHRQ_io
{
	// null: no input.
	internal StandardLibrary.cc* input;
	// null: no output.
	internal StandardLibrary.cb* output;
}

namespace StandardLibrary
{
	// An input stream over bytes in native memory.
	internal unsafe struct cc
	{
		internal byte* data;
		internal ulong size;
		internal ulong position;
	}

	// A string in native memory: data is NUL-terminated, size counts the characters before the NUL.
	internal unsafe struct cb
	{
		internal sbyte* data;
		internal ulong size;
	}
}

internal static class CParser
{
	internal enum TOKEN_TYPE
	{
		TT_EMPTY,
		TT_UPPER,
		TT_LOWER,
		TT_DIGIT,
		TT_UNKNOWN
	}
}

// The token kinds of the BASIC interpreter.
internal struct PBasic
{
	internal const int toknum = 1;
	internal const int tokplus = 2;
	internal const int tokminus = 3;
	internal const int toktimes = 4;
	internal const int tokdiv = 5;
	internal const int toklp = 6;
	internal const int tokrp = 7;
	internal const int tokcomma = 11;
}

internal unsafe struct tokenrec
{
	internal int kind;
	internal double num;
	internal tokenrec* next;
}

// The interpreter's place in a statement: t is the current token, null past the end.
internal unsafe struct LOC_exec
{
	internal tokenrec* t;
}

[StructLayout(LayoutKind.Sequential, Size = 1264)]
internal unsafe struct phase
{
	internal sbyte* name;
}

[StructLayout(LayoutKind.Sequential, Size = 1504)]
internal struct species
{
}

[StructLayout(LayoutKind.Sequential, Size = 400)]
internal struct logk
{
}

internal struct master
{
}

internal struct CVodeMemRec
{
	// The method order.
	internal int q;
}
