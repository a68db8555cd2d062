/*
 * Static helpers used through Module1. The numeric routines are integer powers, a clamped power of
 * ten and exponential, a unit-roundoff probe, and a root search in which ScanForRoot brackets a
 * sign change of SolidSolutionResidual and hands the bracket to BisectRoot. Memory helpers wrap
 * malloc, calloc, realloc and free. The Create* methods build an object with new, run an
 * initializer, delete the raw block if that initializer throws, and pass the result on. The rest
 * are bit, token and comparison helpers.
 */
using System;

internal partial class Module1
{
	/// <summary>
	/// Delegates to PowBySquaring, so PowInt(2.0, -3) returns 1/8 = 0.125.
	/// </summary>
	internal static double PowInt(double _X, int _Y)
	{
		return PowBySquaring(_X, _Y);
	}

	internal static unsafe double ReadDouble(cxxSurfDL* a)
	{
		return a->value;
	}

	internal static bool IsNaN(double num)
	{
		return Module1._isnan(num) != 0;
	}

	/// <summary>
	/// Gives C99 semantics on the Microsoft runtime. With a nonzero size, _vsnprintf_s is called
	/// with count ulong.MaxValue (truncate mode), and its count is returned unless it reports
	/// truncation with -1. On truncation, or when size is 0, _vscprintf supplies the full length
	/// the output would need, excluding the terminator.
	/// </summary>
	internal unsafe static int c99_vsnprintf(sbyte* outBuf, ulong size, sbyte* format, sbyte* ap)
	{
		if (size != 0uL)
		{
			int num = Module1._vsnprintf_s(outBuf, size, ulong.MaxValue, format, ap);
			if (num != -1)
			{
				return num;
			}
		}
		return Module1._vscprintf(format, ap);
	}

	/// <summary>
	/// Each argument points to a string pointer, the layout a qsort comparator gets for an array of
	/// strings. At most 256 characters are compared.
	/// </summary>
	internal unsafe static int CompareStringPointers(void* ptr1, void* ptr2)
	{
		return Module1.strncmp(*(sbyte**)ptr1, *(sbyte**)ptr2, 256uL);
	}

	internal static double PowBySquaring(double _X, int _Y)
	{
		uint num;
		if (_Y >= 0)
		{
			num = (uint)_Y;
		}
		else
		{
			// Negating in uint keeps int.MinValue valid: it becomes 2147483648 instead of
			// overflowing.
			num = (uint)(-(uint)_Y);
		}
		double num2 = 1.0;
		while (true)
		{
			// Example: 3^5 with num = 101b. Bit 1 gives num2 = 3 and X becomes 9. Bit 0 leaves
			// num2 alone and X becomes 81. Bit 1 gives num2 = 243, then num reaches 0. An exponent
			// of 0 leaves num2 = 1.
			if ((num & 1u) != 0u)
			{
				num2 *= _X;
			}
			num >>= 1;
			// Breaking before squaring skips a last square that would go unused.
			if (num == 0u)
			{
				break;
			}
			_X *= _X;
		}
		double result;
		if (_Y < 0)
		{
			result = 1.0 / num2;
		}
		else
		{
			result = num2;
		}
		return result;
	}

	/// <summary>
	/// A deltaq of -1 calls ieu and +1 calls iet. Any other value does nothing.
	/// </summary>
	internal static unsafe void AdjustOrder(CVodeMemRec* cv_mem, int deltaq)
	{
		if (deltaq != -1)
		{
			if (deltaq == 1)
			{
				Module1.iet(cv_mem);
			}
		}
		else
		{
			Module1.ieu(cv_mem);
		}
	}

	internal static unsafe int* DenseAllocPiv(int N)
	{
		int* result;
		if (N <= 0)
		{
			result = null;
		}
		else
		{
			// The byte count is formed in ulong so a large N cannot overflow int. N <= 0 gives
			// null.
			result = (int*)Module1.malloc((ulong)N * sizeof(int));
		}
		return result;
	}

	internal static unsafe void DenseFreePiv(int* p)
	{
		Module1.free(p);
	}

	internal static unsafe int CheckLine(Phreeqc* a, sbyte* @string, int allow_empty, int allow_eof, int allow_keyword, int print)
	{
		// When ire reports nonzero, the print flag passed to irg is forced to 0.
		if (Module1.ire(a) != 0)
		{
			print = 0;
		}
		return Module1.irg(a, @string, allow_empty, allow_eof, allow_keyword, print);
	}

	internal static double abs(double _X)
	{
		return Math.Abs(_X);
	}

	internal static unsafe void WriteDouble(cxxSurfDL* a, double t)
	{
		a->value = t;
	}

	internal unsafe static StandardLibrary.cb* Trim(StandardLibrary.cb* s)
	{
		return Module1.iuc(Module1.iud(s));
	}

	internal static unsafe uint GetBits(Phreeqc* a, uint bits, int position, int number)
	{
		// Takes `number` bits whose highest bit is `position`. Example: bits 10110b, position 3,
		// number 2: the value is shifted right by 2 to 101b and masked with 11b, giving 01b = 1.
		return (bits >> (position - number + 1)) & ~(uint.MaxValue << number);
	}

	internal static unsafe uint SetBit(Phreeqc* a, uint bits, int position, int value)
	{
		uint result = 1u << position;
		// A value of zero clears the bit at position, and any other value sets it.
		if (value == 0)
		{
			result = ~result & bits;
		}
		else
		{
			result |= bits;
		}
		return result;
	}

	internal static unsafe PHRQ_io* GetIo(Phreeqc* a)
	{
		return a->io;
	}

	internal static unsafe double ScanForRoot(Phreeqc* a, double a0, double a1, double kc, double kb, double xcaq, double xbaq)
	{
		// Samples the residual at x = 0, 0.1, … 1.0. The first pair of neighbours with opposite
		// signs becomes the bracket [result, num] for BisectRoot. If no sign change is found, the
		// method returns 0.
		double result = 0.0;
		double previous = Module1.SolidSolutionResidual(a, 0.0, a0, a1, kc, kb, xcaq, xbaq);
		int i = 1;
		double num;
		double num2;
		do
		{
			num = (double)i / 10.0;
			num2 = Module1.SolidSolutionResidual(a, num, a0, a1, kc, kb, xcaq, xbaq);
			// A negative product means the two residuals differ in sign. An exact zero makes the
			// product 0, so it does not trigger.
			if (num2 * previous < 0.0)
			{
				return Module1.BisectRoot(a, a0, a1, result, num, kc, kb, xcaq, xbaq);
			}
			result = num;
			previous = num2;
			i++;
		}
		while (i <= 10);
		return 0.0;
	}

	/// <summary>
	/// x0 always stays on the side whose residual has the same sign as residual0. A bracket 0.1 wide
	/// stops after 24 halvings, since 0.1/2^24 is about 6e-9, below 1e-8. It returns the midpoint.
	/// </summary>
	internal static unsafe double BisectRoot(Phreeqc* a, double a0, double a1, double x0, double x1, double kc, double kb, double xcaq, double xbaq)
	{
		double residual0 = Module1.SolidSolutionResidual(a, x0, a0, a1, kc, kb, xcaq, xbaq);
		double step = x1 - x0;
		int iterations = 0;
		double mid;
		double residualMid;
		do
		{
			step *= 0.5;
			mid = step + x0;
			residualMid = Module1.SolidSolutionResidual(a, mid, a0, a1, kc, kb, xcaq, xbaq);
			if (step < 1E-08)
			{
				break;
			}
			if (residualMid == 0.0)
			{
				break;
			}
			// When the midpoint keeps residual0's sign, the root lies above it and x0 advances.
			// Otherwise x0 stays put and the next, halved step searches the lower half.
			if (residualMid * residual0 >= 0.0)
			{
				x0 = mid;
				residual0 = residualMid;
			}
			iterations++;
		}
		while (iterations < 100);
		return step + x0;
	}

	internal static unsafe double SolidSolutionResidual(Phreeqc* a, double xb, double a0, double a1, double kc, double kb, double xcaq, double xbaq)
	{
		// num is taken from the unclamped xb, so xb = 0 still gives num = 1. Only exact 0
		// endpoints are nudged to 1e-20.
		double num = 1.0 - xb;
		if (xb == 0.0)
		{
			xb = 1E-20;
		}
		if (num == 0.0)
		{
			num = 1E-20;
		}
		double num2 = xb * 4.0;
		// num3 is kc·exp((a0 − (3 − 4xb)a1)·xb²) divided by kb·exp((a0 + (4xb − 1)a1)·(1 − xb)²).
		// The residual combines it with xcaq and xbaq, and its zero is what ScanForRoot searches
		// for.
		double num3 = Math.Exp((a0 - (3.0 - num2) * a1) * xb * xb) * kc / (Math.Exp(((num2 - 1.0) * a1 + a0) * num * num) * kb);
		return (xb / num3 + num) * xcaq + (num3 * num + xb) * xbaq - 1.0;
	}

	internal static unsafe void N_VDispose_Serial(_generic_N_Vector* v)
	{
		// The content is freed first because it is reached through v, which is freed next.
		Module1.free(v->content);
		Module1.free(v);
	}

	internal unsafe static CParser.TOKEN_TYPE ClassifyToken(StandardLibrary.cb* token)
	{
		// If okq holds, the token is TT_EMPTY. Otherwise only the first character decides the
		// type: "Ca" gives TT_UPPER, and "-3" or ".5" give TT_DIGIT.
		CParser.TOKEN_TYPE result;
		if (!Module1.okq(token))
		{
			if (Module1.isupper(*Module1.pqu(token, 0uL)) != 0)
			{
				result = CParser.TOKEN_TYPE.TT_UPPER;
			}
			else if (Module1.islower(*Module1.pqu(token, 0uL)) != 0)
			{
				result = CParser.TOKEN_TYPE.TT_LOWER;
			}
			else if (Module1.isdigit(*Module1.pqu(token, 0uL)) == 0 && *Module1.pqu(token, 0uL) != '.' && *Module1.pqu(token, 0uL) != '-')
			{
				result = CParser.TOKEN_TYPE.TT_UNKNOWN;
			}
			else
			{
				result = CParser.TOKEN_TYPE.TT_DIGIT;
			}
		}
		else
		{
			result = CParser.TOKEN_TYPE.TT_EMPTY;
		}
		return result;
	}

	internal unsafe static StandardLibrary.cb* TrimBothEnds(StandardLibrary.cb* s)
	{
		return Module1.iuc(Module1.iud(s));
	}

	internal static unsafe int RoundedExpression(PBasic* a, LOC_exec* LINK)
	{
		// floor(x + 0.5) rounds halves upward: 2.5 gives 3 and -2.5 gives -2.
		return (int)Math.Floor(Module1.ksx(a, LINK) + 0.5);
	}

	internal static unsafe int RoundedFactor(PBasic* a, LOC_exec* LINK)
	{
		return (int)Math.Floor(Module1.ktb(a, LINK) + 0.5);
	}

	internal static unsafe void RunNestedCommand(PBasic* a, LOC_exec* LINK)
	{
		Module1.ktr(a, LINK);
	}

	internal static unsafe void SkipIntegerAndRequire(PBasic* a, LOC_exec* LINK)
	{
		// The rounded value is discarded. Only the parse it performs matters before ktf is called
		// with tokcomma.
		Module1.RoundedFactor(a, LINK);
		Module1.ktf(a, PBasic.tokcomma, LINK);
	}

	internal static unsafe int ZeroResult(PBasic* a)
	{
		return 0;
	}

	internal unsafe static void* AllocateMemory(Phreeqc* a, ulong b)
	{
		return Module1.malloc(b);
	}

	internal unsafe static void FreeMemory(Phreeqc* a, void* ptr)
	{
		Module1.free(ptr);
	}

	internal unsafe static void FreeAllMemory(Phreeqc* a)
	{
	}

	internal unsafe static void* AllocateZeroedMemory(Phreeqc* a, ulong b, ulong c)
	{
		return Module1.calloc(b, c);
	}

	internal unsafe static void* ReallocateMemory(Phreeqc* a, void* b, ulong c)
	{
		return Module1.realloc(b, c);
	}

	internal static unsafe int GetCharacter(PHRQ_io* a)
	{
		// A null value from mac makes the result -1.
		StandardLibrary.cc* ptr = Module1.mac(a);
		int result;
		if (ptr != null)
		{
			int num = Module1.oku(ptr);
			// When the first read is 13 and okg gives 10, the result is the value of a second oku
			// call.
			if (num == 13 && Module1.okg(ptr) == 10)
			{
				num = Module1.oku(ptr);
			}
			result = num;
		}
		else
		{
			result = -1;
		}
		return result;
	}

	internal static unsafe void IgnoreFormattedMessage(PHRQ_io* a, sbyte* format)
	{
	}

	internal unsafe static void ForwardToIoFirst(Phreeqc* a)
	{
		PHRQ_io* io = Module1.GetIo(a);
		// A missing io is skipped rather than forwarded.
		if (io != null)
		{
			Module1.lzo(io);
		}
	}

	internal unsafe static void ForwardToIoSecond(Phreeqc* a)
	{
		PHRQ_io* io = Module1.GetIo(a);
		if (io != null)
		{
			Module1.lzf(io);
		}
	}

	internal unsafe static void ForwardToIoThird(Phreeqc* a)
	{
		PHRQ_io* io = Module1.GetIo(a);
		if (io != null)
		{
			Module1.lzl(io);
		}
	}

	internal static unsafe double DiffuseLayerFactor1(Phreeqc* a, double Y)
	{
		double result = 0.0;
		if (Y != 0.0)
		{
			// Y = 0 returns 0 instead of dividing by zero. Example: Y = 1 gives (1 − 2e⁻¹)·2 ≈
			// 0.5285.
			result = (1.0 - Math.Exp(-Y) * (Y + 1.0)) * 2.0 / (Y * Y);
		}
		return result;
	}

	internal static unsafe double DiffuseLayerFactor2(Phreeqc* a, double Y)
	{
		double result = 0.0;
		if (Y != 0.0)
		{
			double num = Y * Y;
			// Example: Y = 1 gives (1 − 2.5e⁻¹)·(−2) ≈ −0.1606. Y = 0 returns 0.
			result = (1.0 - Math.Exp(-Y) * (num * 0.5 + (Y + 1.0))) * -2.0 / num;
		}
		return result;
	}

	internal unsafe static void denfree(double** a)
	{
		// Free the data block first, then the pointer array holding it.
		Module1.free(*a);
		Module1.free(a);
	}

	internal static unsafe int FreeMaster(Phreeqc* a, master* master_ptr)
	{
		int result;
		// Returns 0 for a null master, or 1 after nkp runs and the object is deleted.
		if (master_ptr == null)
		{
			result = 0;
		}
		else
		{
			Module1.nkp(master_ptr);
			Module1.delete(master_ptr);
			result = 1;
		}
		return result;
	}

	internal static unsafe phase* CreatePhase(Phreeqc* a)
	{
		// If khr throws, flag stays false and the finally block deletes the raw allocation. A null
		// from new is passed to nlt as is.
		phase* ptr = (phase*)Module1.@new((ulong)sizeof(phase));
		phase* result;
		bool flag = false;
		try
		{
			if (ptr != null)
			{
				result = Module1.khr(ptr);
				flag = true;
			}
			else
			{
				result = null;
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				Module1.delete(ptr);
			}
		}
		Module1.nlt(a, result);
		return result;
	}

	internal unsafe static int ComparePhaseName(void* ptr1, void* ptr2)
	{
		// The key is a name string, and the element is a pointer to a phase pointer, as bsearch
		// passes them.
		phase* ptr3 = *(phase**)ptr2;
		return Module1.ofn((sbyte*)ptr1, ptr3->name);
	}

	internal static unsafe species* CreateSpecies(Phreeqc* a)
	{
		// Uses the same pattern as CreatePhase, with nkn as the initializer and nlz receiving the
		// result.
		species* ptr = (species*)Module1.@new((ulong)sizeof(species));
		species* result;
		bool flag = false;
		try
		{
			if (ptr != null)
			{
				result = Module1.nkn(ptr);
				flag = true;
			}
			else
			{
				result = null;
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				Module1.delete(ptr);
			}
		}
		Module1.nlz(a, result);
		return result;
	}

	internal static unsafe logk* CreateLogK(Phreeqc* a)
	{
		// Uses the same pattern as CreatePhase, with nko as the initializer and nmz receiving the
		// result.
		logk* ptr = (logk*)Module1.@new((ulong)sizeof(logk));
		logk* result;
		bool flag = false;
		try
		{
			if (ptr != null)
			{
				result = Module1.nko(ptr);
				flag = true;
			}
			else
			{
				result = null;
				flag = true;
			}
		}
		finally
		{
			if (!flag)
			{
				Module1.delete(ptr);
			}
		}
		Module1.nmz(a, result);
		return result;
	}

	internal static double UnitRoundoff()
	{
		double num = 1.0;
		double num2 = 2.0;
		if (num2 != 1.0)
		{
			// Halves num until 1 + num rounds to 1. With IEEE doubles that happens at 2^-53, so
			// the method returns 2^-52 ≈ 2.22e-16.
			do
			{
				num *= 0.5;
				num2 = num + 1.0;
			}
			while (num2 != 1.0);
		}
		return num * 2.0;
	}

	internal static double RPowerI(double @base, int exponent)
	{
		double result = 1.0;
		int num;
		if (exponent < 0)
		{
			num = -exponent;
		}
		else
		{
			num = exponent;
		}
		// Multiplies in groups of eight, then one at a time. Example: for exponent 19, num3 = 2
		// gives base^16, num2 = 17, and num4 = 3 adds three more factors. For exponent 0, num2 = 1
		// exceeds num, so the result is 1.
		int num2 = 1;
		if (num >= 8)
		{
			uint num3 = (uint)(num >> 3);
			num2 = (int)num3 * 8 + 1;
			do
			{
				result = result * @base * @base * @base * @base * @base * @base * @base * @base;
				num3--;
			}
			while (num3 > 0u);
		}
		if (num2 <= num)
		{
			int num4 = num - num2 + 1;
			do
			{
				result *= @base;
				num4--;
			}
			while (num4 > 0);
		}
		if (exponent < 0)
		{
			result = 1.0 / result;
		}
		return result;
	}

	internal static double RPowerR(double @base, double exponent)
	{
		double result;
		if (@base <= 0.0)
		{
			// A non-positive base gives 0, even for exponent 0, where Math.Pow would give 1.
			result = 0.0;
		}
		else
		{
			result = Math.Pow(@base, exponent);
		}
		return result;
	}

	internal static double RSqrt(double x)
	{
		double result;
		// Non-positive input returns 0 instead of Math.Sqrt's NaN for negatives.
		if (x <= 0.0)
		{
			result = 0.0;
		}
		else
		{
			result = Math.Sqrt(x);
		}
		return result;
	}

	internal static unsafe int ValuesEqual(Phreeqc* c, double a, double b, double eps)
	{
		int result;
		// The tolerance is inclusive. A NaN difference fails the test and gives 0.
		if (Math.Abs(a - b) <= eps)
		{
			result = 1;
		}
		else
		{
			result = 0;
		}
		return result;
	}

	internal unsafe static void* FreeCheckNull(Phreeqc* a, void* ptr)
	{
		if (ptr != null)
		{
			Module1.FreeMemory(a, ptr);
		}
		// Returning null lets callers write ptr = FreeCheckNull(a, ptr), clearing their pointer in
		// the same step.
		return null;
	}

	internal static double PowerOfTen(double xval)
	{
		double result;
		// Input below -40 gives 0 and input above 3 gives 1000. For example, 2 gives 100 and 5
		// gives 1000.
		if (xval < -40.0)
		{
			result = 0.0;
		}
		else if (xval > 3.0)
		{
			result = 1000.0;
		}
		else
		{
			result = Math.Pow(10.0, xval);
		}
		return result;
	}

	internal static double ClampedExp(double t)
	{
		// 1.442695 is log2(e), so num is the power of two that e^t equals. Example: t = 700 gives
		// num ≈ 1009.9, which exceeds 974, so the result is 2^974.
		double num = t * 1.442695;
		double result;
		if (num > 974.0)
		{
			result = Math.Pow(2.0, 974.0);
		}
		else if (num < -971.0)
		{
			result = Math.Pow(2.0, -971.0);
		}
		else
		{
			result = Math.Exp(t);
		}
		return result;
	}
}
