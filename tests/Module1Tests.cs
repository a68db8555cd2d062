/*
 * Tests for Module1 that build their inputs in native memory. Text, Cb and Tokens make
 * NUL-terminated UTF-8 strings, cb strings and linked token chains, and Captured swaps Console.Out
 * around a call so printed output can be compared. Each test passes these pointers straight to
 * Module1 and checks return values, the memory they point at, or what was written to the console.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

// Some tests swap Console.Out.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public unsafe class Module1Tests
{
	private static sbyte* Text(string s)
	{
		return (sbyte*)Marshal.StringToCoTaskMemUTF8(s);
	}

	/// <summary>
	/// The cb itself is malloc'd. Its size is the string's char count, which matches the bytes
	/// before the NUL only for the ASCII text these tests pass.
	/// </summary>
	private static StandardLibrary.cb* Cb(string s)
	{
		StandardLibrary.cb* cb = (StandardLibrary.cb*)Module1.malloc((ulong)sizeof(StandardLibrary.cb));
		cb->data = Text(s);
		cb->size = (ulong)s.Length;
		return cb;
	}

	/// <summary>
	/// The finally block puts the previous writer back even when the action throws, as the
	/// Assert.Throws cases do.
	/// </summary>
	private static string Captured(Action action)
	{
		TextWriter previous = Console.Out;
		StringWriter writer = new StringWriter();
		Console.SetOut(writer);
		try
		{
			action();
		}
		finally
		{
			Console.SetOut(previous);
		}
		return writer.ToString();
	}

	// "2.5 * ( 3 - 1 )": tokens separated by spaces.
	private static LOC_exec* Tokens(string s)
	{
		string[] words = s.Split(' ');
		tokenrec* t = (tokenrec*)Module1.calloc((ulong)words.Length, (ulong)sizeof(tokenrec));
		for (int i = 0; i < words.Length; i++)
		{
			t[i].kind = "+-*/()".IndexOf(words[i]) + PBasic.tokplus;
			if (words[i] == ",")
			{
				t[i].kind = PBasic.tokcomma;
			}
			else if (t[i].kind < PBasic.tokplus)
			{
				t[i].kind = PBasic.toknum;
				t[i].num = double.Parse(words[i], System.Globalization.CultureInfo.InvariantCulture);
			}
			// The tokens lie next to each other in one calloc block, each linked to the next; the
			// last one's next is null, which ends the expression.
			t[i].next = (i + 1 < words.Length) ? &t[i + 1] : null;
		}
		LOC_exec* link = (LOC_exec*)Module1.malloc((ulong)sizeof(LOC_exec));
		link->t = t;
		return link;
	}

	[Fact]
	public void IntegerPowers()
	{
		Assert.Equal(1024.0, Module1.PowInt(2.0, 10));
		Assert.Equal(0.125, Module1.PowBySquaring(2.0, -3));
		// int.MinValue is even, so (-1) to that power is 1; its negation does not fit in an int.
		Assert.Equal(1.0, Module1.PowBySquaring(-1.0, int.MinValue));
		Assert.Equal(double.PositiveInfinity, Module1.PowBySquaring(0.0, -1));
		Assert.Equal(1162261467.0, Module1.RPowerI(3.0, 19));
		Assert.Equal(256.0, Module1.RPowerI(2.0, 8));
		Assert.Equal(0.25, Module1.RPowerI(2.0, -2));
		Assert.Equal(1.0, Module1.RPowerI(5.0, 0));
	}

	[Fact]
	public void GuardedRealFunctions()
	{
		Assert.Equal(2.0, Module1.RPowerR(4.0, 0.5));
		// A negative base with a fractional exponent is expected to give 0, not NaN, and RSqrt of
		// a negative number gives 0 too.
		Assert.Equal(0.0, Module1.RPowerR(-4.0, 0.5));
		Assert.Equal(3.0, Module1.RSqrt(9.0));
		Assert.Equal(0.0, Module1.RSqrt(-9.0));
		Assert.Equal(100.0, Module1.PowerOfTen(2.0), 12);
		Assert.Equal(0.0, Module1.PowerOfTen(-41.0));
		Assert.Equal(1000.0, Module1.PowerOfTen(4.0));
		Assert.Equal(Math.E, Module1.ClampedExp(1.0));
		Assert.Equal(Math.Pow(2.0, 974.0), Module1.ClampedExp(1000.0));
		Assert.Equal(Math.Pow(2.0, -971.0), Module1.ClampedExp(-1000.0));
		Assert.Equal(2.0, Module1.abs(-2.0));
	}

	[Fact]
	public void FloatingPointChecks()
	{
		Assert.True(Module1.IsNaN(double.NaN));
		Assert.False(Module1.IsNaN(1.0));
		Assert.Equal(Math.Pow(2.0, -52.0), Module1.UnitRoundoff());
		// With tolerance 0.1, 1.0 and 1.05 count as equal but 1.0 and 1.2 do not. With tolerance
		// 0, identical values still count as equal.
		Assert.Equal(1, Module1.ValuesEqual(null, 1.0, 1.05, 0.1));
		Assert.Equal(0, Module1.ValuesEqual(null, 1.0, 1.2, 0.1));
		Assert.Equal(1, Module1.ValuesEqual(null, 1.0, 1.0, 0.0));
	}

	[Fact]
	public void FormattedLengthGivesTheFullLengthWhenCut()
	{
		// This builds a Windows x64 style va_list, one 8-byte slot per argument: the int, the
		// double's bits, then the string pointer.
		long* ap = stackalloc long[3];
		ap[0] = 7L;
		((double*)ap)[1] = 0.125;
		ap[2] = (long)Text("abc");
		sbyte* format = Text("%d %g %s");
		sbyte* buffer = stackalloc sbyte[32];
		// The result is 11, the length of the whole text "7 0.125 abc", even when the 8-byte
		// buffer holds only the first 7 characters and the NUL. A null buffer of size 0 gives the
		// same count.
		Assert.Equal(11, Module1.c99_vsnprintf(buffer, 8uL, format, (sbyte*)ap));
		Assert.Equal("7 0.125", new string(buffer));
		Assert.Equal(11, Module1.c99_vsnprintf(null, 0uL, format, (sbyte*)ap));
		Assert.Equal(11, Module1.c99_vsnprintf(buffer, 32uL, format, (sbyte*)ap));
		Assert.Equal("7 0.125 abc", new string(buffer));
	}

	[Fact]
	public void Comparators()
	{
		sbyte* abc = Text("abc");
		sbyte* abd = Text("abd");
		// Both comparators take the address of a pointer, the form a sort callback receives.
		Assert.True(Module1.CompareStringPointers(&abc, &abd) < 0);
		Assert.Equal(0, Module1.CompareStringPointers(&abc, &abc));
		phase* calcite = Module1.CreatePhase(null);
		calcite->name = Text("Calcite");
		// Names compare without regard to case. "CALCITES" sorts after "Calcite" because it is
		// longer.
		Assert.Equal(0, Module1.ComparePhaseName(Text("CALCITE"), &calcite));
		Assert.True(Module1.ComparePhaseName(Text("ARAGONITE"), &calcite) < 0);
		Assert.True(Module1.ComparePhaseName(Text("CALCITES"), &calcite) > 0);
	}

	[Fact]
	public void AdjustOrderStepsOnlyForPlusOrMinusOne()
	{
		// Starting from q = 2, a delta of 1 gives 3 and -1 gives 1. Deltas of 0 and 2 leave q at
		// 2.
		int[] expected = { 3, 1, 2, 2 };
		int[] deltas = { 1, -1, 0, 2 };
		for (int i = 0; i < deltas.Length; i++)
		{
			CVodeMemRec cv = new CVodeMemRec { q = 2 };
			Module1.AdjustOrder(&cv, deltas[i]);
			Assert.Equal(expected[i], cv.q);
		}
	}

	[Fact]
	public void Memory()
	{
		int* block = (int*)Module1.AllocateMemory(null, 16uL);
		block[3] = 42;
		// The value written at block[3] must still be there after growing the block from 16 to
		// 4096 bytes.
		block = (int*)Module1.ReallocateMemory(null, block, 4096uL);
		Assert.Equal(42, block[3]);
		Assert.True(Module1.FreeCheckNull(null, block) == null);
		Assert.True(Module1.FreeCheckNull(null, null) == null);
		byte* zeroed = (byte*)Module1.AllocateZeroedMemory(null, 64uL, 8uL);
		// 64 elements of 8 bytes make the 512 bytes checked for zero.
		Assert.True(new Span<byte>(zeroed, 512).IndexOfAnyExcept((byte)0) < 0);
		Module1.FreeMemory(null, zeroed);
		Module1.FreeAllMemory(null);
		Assert.True(Module1.DenseAllocPiv(0) == null);
		int* piv = Module1.DenseAllocPiv(3);
		piv[2] = 5;
		Module1.DenseFreePiv(piv);
		// One row pointer whose row is a separate 32-byte block.
		double** rows = (double**)Module1.malloc(8uL);
		*rows = (double*)Module1.malloc(32uL);
		Module1.denfree(rows);
		_generic_N_Vector* v = (_generic_N_Vector*)Module1.malloc(8uL);
		v->content = Module1.malloc(32uL);
		Module1.N_VDispose_Serial(v);
	}

	[Fact]
	public void CheckLineFollowsTheAllowFlagsAndEchoes()
	{
		PHRQ_io io = new PHRQ_io { output = Cb("") };
		Phreeqc p = new Phreeqc { io = &io };
		Phreeqc* a = &p;
		// After the line come the allow-empty, allow-EOF, allow-keyword and print flags, as these
		// cases show. A null line follows only the EOF flag.
		Assert.Equal(0, Module1.CheckLine(&p, null, 1, 0, 1, 0));
		Assert.Equal(1, Module1.CheckLine(&p, null, 0, 1, 0, 0));
		Assert.Equal(0, Module1.CheckLine(&p, Text(" \t"), 0, 1, 1, 0));
		Assert.Equal(1, Module1.CheckLine(&p, Text(" \t"), 1, 0, 0, 0));
		// Leading spaces do not hide the keyword, and "End" in mixed case counts as data.
		Assert.Equal(0, Module1.CheckLine(&p, Text("  SOLUTION_SPECIES 1"), 1, 1, 0, 0));
		Assert.Equal(1, Module1.CheckLine(&p, Text("END"), 0, 0, 1, 0));
		Assert.Equal(1, Module1.CheckLine(&p, Text("End"), 0, 0, 0, 0));
		Assert.Equal(1, Module1.CheckLine(&p, Text("CO2 1.0"), 0, 0, 0, 1));
		// With quiet set, the printed line "Ca 2" is not echoed. Only "CO2 1.0" reaches the
		// console, and the output is empty afterwards.
		p.quiet = 1;
		Assert.Equal(1, Module1.CheckLine(&p, Text("Ca 2"), 0, 0, 0, 1));
		Assert.Equal("CO2 1.0\n", Captured(() => Module1.ForwardToIoThird(a)));
		Assert.Equal(0uL, io.output->size);
	}

	[Fact]
	public void StringsAndTokens()
	{
		// Trim returns the same cb it was given and cuts white space from both ends: " \t ab c \n"
		// becomes "ab c", size 4.
		StandardLibrary.cb* s = Cb(" \t ab c \n");
		Assert.True(s == Module1.Trim(s));
		Assert.Equal("ab c", new string(s->data));
		Assert.Equal(4uL, s->size);
		s = Cb("\n x\t");
		Module1.TrimBothEnds(s);
		Assert.Equal("x", new string(s->data));
		// A token's class follows its first character: "e-" counts as lower case, while ".5" and
		// "-2" count as digits.
		string[] tokens = { "", "Ca", "e-", "1.5", ".5", "-2", "+" };
		CParser.TOKEN_TYPE[] types = { CParser.TOKEN_TYPE.TT_EMPTY, CParser.TOKEN_TYPE.TT_UPPER, CParser.TOKEN_TYPE.TT_LOWER, CParser.TOKEN_TYPE.TT_DIGIT, CParser.TOKEN_TYPE.TT_DIGIT, CParser.TOKEN_TYPE.TT_DIGIT, CParser.TOKEN_TYPE.TT_UNKNOWN };
		for (int i = 0; i < tokens.Length; i++)
		{
			Assert.Equal(types[i], Module1.ClassifyToken(Cb(tokens[i])));
		}
	}

	[Fact]
	public void BitFields()
	{
		// Bits 7, 6 and 5 of 1010_0000 are 1, 0 and 1, so the field starting at bit 7 and running
		// 3 bits down is 0b101.
		Assert.Equal(0b101u, Module1.GetBits(null, 0b1010_0000u, 7, 3));
		Assert.Equal(0b1000u, Module1.SetBit(null, 0u, 3, 1));
		Assert.Equal(0b1110u, Module1.SetBit(null, 0b1111u, 0, 0));
	}

	[Fact]
	public void DoubleInABlock()
	{
		cxxSurfDL block;
		Module1.WriteDouble(&block, -1.5e-7);
		Assert.Equal(-1.5e-7, Module1.ReadDouble(&block));
	}

	[Fact]
	public void InputAndOutput()
	{
		// Eight bytes read as seven characters: the CR before the LF is dropped, while the lone CR
		// before "e" is kept.
		byte[] bytes = "ab\r\ncd\re"u8.ToArray();
		fixed (byte* data = bytes)
		{
			StandardLibrary.cc input = new StandardLibrary.cc { data = data, size = (ulong)bytes.Length };
			PHRQ_io io = new PHRQ_io { input = &input, output = Cb("") };
			Phreeqc p = new Phreeqc { io = &io };
			Phreeqc* a = &p;
			Assert.True(Module1.GetIo(&p) == &io);
			string read = "";
			for (int i = 0; i < 7; i++)
			{
				read += (char)Module1.GetCharacter(&io);
			}
			Assert.Equal("ab\ncd\re", read);
			Assert.Equal(-1, Module1.GetCharacter(&io));
			Module1.IgnoreFormattedMessage(&io, Text("%s"));
			// The position is rewound, yet reads still give -1 after ForwardToIoFirst.
			input.position = 0uL;
			Module1.ForwardToIoFirst(&p);
			Assert.Equal(-1, Module1.GetCharacter(&io));
			Module1.CheckLine(&p, Text("x"), 0, 0, 0, 1);
			// With the output gone, the echo of "x" never reaches the console.
			Module1.ForwardToIoSecond(&p);
			Assert.True(io.output == null);
			Assert.Equal("", Captured(() => Module1.ForwardToIoThird(a)));
			// A Phreeqc with a null io must pass through all three forwarders without an
			// exception.
			Phreeqc none = new Phreeqc();
			Module1.ForwardToIoFirst(&none);
			Module1.ForwardToIoSecond(&none);
			Module1.ForwardToIoThird(&none);
		}
	}

	[Fact]
	public void SolidSolutionRoot()
	{
		// With a0 = a1 = 0 the residual is linear: 0.1 - 0.55 xb for kc / kb = 2.
		Assert.Equal(0.1 / 0.55, Module1.ScanForRoot(null, 0.0, 0.0, 2.0, 1.0, 0.5, 0.3), 7);
		Assert.Equal(0.0, Module1.SolidSolutionResidual(null, 0.1 / 0.55, 0.0, 0.0, 2.0, 1.0, 0.5, 0.3), 12);
		// This residual changes sign in (0.4, 0.5) and again in (0.9, 1): the first is taken.
		double root = Module1.ScanForRoot(null, 2.0, 0.5, 3.0, 1.0, 0.5, 0.4);
		Assert.InRange(root, 0.4, 0.5);
		Assert.Equal(0.0, Module1.SolidSolutionResidual(null, root, 2.0, 0.5, 3.0, 1.0, 0.5, 0.4), 7);
		Assert.Equal(0.0, Module1.ScanForRoot(null, 0.0, 0.0, 2.0, 1.0, 0.0, 0.0));
	}

	[Fact]
	public void DiffuseLayerFactors()
	{
		// At 1 the factors are 2 - 4/e and 5/e - 2, and at 0 both are exactly 0.
		Assert.Equal(2.0 - 4.0 / Math.E, Module1.DiffuseLayerFactor1(null, 1.0), 12);
		Assert.Equal(5.0 / Math.E - 2.0, Module1.DiffuseLayerFactor2(null, 1.0), 12);
		Assert.Equal(0.0, Module1.DiffuseLayerFactor1(null, 0.0));
		Assert.Equal(0.0, Module1.DiffuseLayerFactor2(null, 0.0));
	}

	[Fact]
	public void BasicExpressions()
	{
		// Multiplication binds tighter than addition: 1 + 6 - 2 = 5. For ties, 2.5 rounds to 3 but
		// -2.5 rounds to -2.
		Assert.Equal(5, Module1.RoundedExpression(null, Tokens("2.5 * ( 3 - 1 )")));
		Assert.Equal(5, Module1.RoundedExpression(null, Tokens("1 + 2 * 3 - 4 / 2")));
		Assert.Equal(3, Module1.RoundedExpression(null, Tokens("5 / 2")));
		Assert.Equal(-2, Module1.RoundedFactor(null, Tokens("- 2.5")));
		LOC_exec* link = Tokens("3 , 4");
		// This consumes the "3" and the required comma, leaving the chain on the token 4.
		Module1.SkipIntegerAndRequire(null, link);
		Assert.Equal(4.0, link->t->num);
		Assert.Throws<InvalidOperationException>(() => Module1.SkipIntegerAndRequire(null, Tokens("3 )")));
		Assert.Throws<InvalidOperationException>(() => Module1.RoundedExpression(null, Tokens("( 1 + 2")));
		Assert.Throws<InvalidOperationException>(() => Module1.RoundedExpression(null, Tokens("1 * )")));
		// The two expressions are printed on one line, separated by a tab. Without a comma between
		// them, "1 2" throws.
		Assert.Equal("2\t1.5\n", Captured(() => Module1.RunNestedCommand(null, Tokens("1 + 1 , 6 / 4"))));
		Assert.Throws<InvalidOperationException>(() => Module1.RunNestedCommand(null, Tokens("1 2")));
		Assert.Equal(0, Module1.ZeroResult(null));
	}

	[Fact]
	public void Items()
	{
		// Each new item is a zeroed block of its struct's full size: 1264, 1504 and 400 bytes.
		Assert.True(new Span<byte>(Module1.CreatePhase(null), 1264).IndexOfAnyExcept((byte)0) < 0);
		Assert.True(new Span<byte>(Module1.CreateSpecies(null), 1504).IndexOfAnyExcept((byte)0) < 0);
		Assert.True(new Span<byte>(Module1.CreateLogK(null), 400).IndexOfAnyExcept((byte)0) < 0);
		// FreeMaster gives 0 for a null master and 1 for an allocated one.
		Assert.Equal(0, Module1.FreeMaster(null, null));
		Assert.Equal(1, Module1.FreeMaster(null, (master*)Module1.@new((ulong)sizeof(master))));
	}
}
