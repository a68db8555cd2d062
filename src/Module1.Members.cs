using System;
using System.Globalization;
using System.Runtime.InteropServices;

internal partial class Module1
{
	internal static unsafe int ire(Phreeqc* a)
	{
		return a->quiet;
	}

	/// <summary>
	/// Checks one input line; null is the end of the input. A line of white space is empty, a line
	/// whose first word is all capital letters or '_' is a keyword, and any other is data, which may
	/// always stand. A printed line is added, with a newline, to the io's output.
	/// </summary>
	internal static unsafe int irg(Phreeqc* a, sbyte* @string, int allow_empty, int allow_eof, int allow_keyword, int print)
	{
		if (@string == null)
		{
			return (allow_eof != 0) ? 1 : 0;
		}
		PHRQ_io* io = Module1.GetIo(a);
		if (print != 0 && io != null && io->output != null)
		{
			StandardLibrary.cb* output = io->output;
			ulong length = (ulong)MemoryMarshal.CreateReadOnlySpanFromNullTerminated((byte*)@string).Length;
			output->data = (sbyte*)Module1.realloc(output->data, output->size + length + 2uL);
			Buffer.MemoryCopy(@string, output->data + output->size, length, length);
			output->size += length + 1uL;
			output->data[output->size - 1uL] = 10;
			output->data[output->size] = 0;
		}
		sbyte* ptr = @string;
		while (*ptr != 0 && Module1.isspace(*ptr) != 0)
		{
			ptr++;
		}
		if (*ptr == 0)
		{
			return (allow_empty != 0) ? 1 : 0;
		}
		while (Module1.isupper(*ptr) != 0 || *ptr == 95)
		{
			ptr++;
		}
		if (*ptr == 0 || Module1.isspace(*ptr) != 0)
		{
			return (allow_keyword != 0) ? 1 : 0;
		}
		return 1;
	}

	internal static unsafe StandardLibrary.cc* mac(PHRQ_io* a)
	{
		return a->input;
	}

	internal static unsafe int oku(StandardLibrary.cc* s)
	{
		int num = Module1.okg(s);
		if (num != -1)
		{
			s->position++;
		}
		return num;
	}

	internal static unsafe int okg(StandardLibrary.cc* s)
	{
		if (s->position >= s->size)
		{
			return -1;
		}
		return s->data[s->position];
	}

	internal static unsafe void lzo(PHRQ_io* io)
	{
		io->input = null;
	}

	internal static unsafe void lzf(PHRQ_io* io)
	{
		io->output = null;
	}

	internal static unsafe void lzl(PHRQ_io* io)
	{
		StandardLibrary.cb* output = io->output;
		if (output != null && output->size != 0uL)
		{
			Console.Out.Write(Marshal.PtrToStringUTF8((IntPtr)output->data));
			Console.Out.Flush();
			output->size = 0uL;
			*output->data = 0;
		}
	}

	internal static unsafe bool okq(StandardLibrary.cb* s)
	{
		return s->size == 0uL;
	}

	internal static unsafe sbyte* pqu(StandardLibrary.cb* s, ulong i)
	{
		return s->data + i;
	}

	internal static unsafe StandardLibrary.cb* iud(StandardLibrary.cb* s)
	{
		while (s->size != 0uL && Module1.isspace(s->data[s->size - 1uL]) != 0)
		{
			s->size--;
		}
		s->data[s->size] = 0;
		return s;
	}

	internal static unsafe StandardLibrary.cb* iuc(StandardLibrary.cb* s)
	{
		ulong num = 0uL;
		while (num < s->size && Module1.isspace(s->data[num]) != 0)
		{
			num++;
		}
		s->size -= num;
		for (ulong i = 0uL; i <= s->size; i++)
		{
			s->data[i] = s->data[i + num];
		}
		return s;
	}

	/// <summary>
	/// An expression: terms joined by + and -, each term factors joined by * and /. LINK->t is left
	/// on the first token that is not part of it.
	/// </summary>
	internal static unsafe double ksx(PBasic* a, LOC_exec* LINK)
	{
		double result = 0.0;
		int kind = PBasic.tokplus;
		while (true)
		{
			double term = Module1.ktb(a, LINK);
			while (LINK->t != null && (LINK->t->kind == PBasic.toktimes || LINK->t->kind == PBasic.tokdiv))
			{
				int op = LINK->t->kind;
				LINK->t = LINK->t->next;
				double factor = Module1.ktb(a, LINK);
				term = (op == PBasic.toktimes) ? (term * factor) : (term / factor);
			}
			result = (kind == PBasic.tokplus) ? (result + term) : (result - term);
			if (LINK->t == null || (LINK->t->kind != PBasic.tokplus && LINK->t->kind != PBasic.tokminus))
			{
				return result;
			}
			kind = LINK->t->kind;
			LINK->t = LINK->t->next;
		}
	}

	internal static unsafe double ktb(PBasic* a, LOC_exec* LINK)
	{
		tokenrec* t = LINK->t;
		if (t != null)
		{
			LINK->t = t->next;
			if (t->kind == PBasic.toknum)
			{
				return t->num;
			}
			if (t->kind == PBasic.tokminus)
			{
				return -Module1.ktb(a, LINK);
			}
			if (t->kind == PBasic.toklp)
			{
				double result = Module1.ksx(a, LINK);
				Module1.ktf(a, PBasic.tokrp, LINK);
				return result;
			}
		}
		throw new InvalidOperationException("Syntax error: expected a number, '-' or '('");
	}

	internal static unsafe void ktf(PBasic* a, int k, LOC_exec* LINK)
	{
		if (LINK->t == null || LINK->t->kind != k)
		{
			throw new InvalidOperationException("Syntax error: expected token kind " + k);
		}
		LINK->t = LINK->t->next;
	}

	/// <summary>
	/// A print command: the expressions up to the end of the tokens, separated by commas, are
	/// written on one line, separated by tabs.
	/// </summary>
	internal static unsafe void ktr(PBasic* a, LOC_exec* LINK)
	{
		string line = Module1.ksx(a, LINK).ToString(CultureInfo.InvariantCulture);
		while (LINK->t != null)
		{
			Module1.ktf(a, PBasic.tokcomma, LINK);
			line += "\t" + Module1.ksx(a, LINK).ToString(CultureInfo.InvariantCulture);
		}
		Console.Out.WriteLine(line);
	}

	internal static unsafe phase* khr(phase* ptr)
	{
		NativeMemory.Clear(ptr, (nuint)sizeof(phase));
		return ptr;
	}

	internal static unsafe species* nkn(species* ptr)
	{
		NativeMemory.Clear(ptr, (nuint)sizeof(species));
		return ptr;
	}

	internal static unsafe logk* nko(logk* ptr)
	{
		NativeMemory.Clear(ptr, (nuint)sizeof(logk));
		return ptr;
	}

	internal static unsafe int nlt(Phreeqc* a, phase* ptr)
	{
		return (ptr != null) ? 1 : 0;
	}

	internal static unsafe int nlz(Phreeqc* a, species* ptr)
	{
		return (ptr != null) ? 1 : 0;
	}

	internal static unsafe int nmz(Phreeqc* a, logk* ptr)
	{
		return (ptr != null) ? 1 : 0;
	}

	internal static unsafe void nkp(master* master_ptr)
	{
		// A master holds nothing of its own to release.
	}

	/// <summary>
	/// Compares two strings without regard to case, like strcmp.
	/// </summary>
	internal static unsafe int ofn(sbyte* str_ptr1, sbyte* str_ptr2)
	{
		int num;
		int num2;
		do
		{
			num = Module1.tolower((byte)*str_ptr1++);
			num2 = Module1.tolower((byte)*str_ptr2++);
		}
		while (num == num2 && num != 0);
		return num - num2;
	}

	internal static unsafe void iet(CVodeMemRec* cv_mem)
	{
		cv_mem->q++;
	}

	internal static unsafe void ieu(CVodeMemRec* cv_mem)
	{
		cv_mem->q--;
	}
}
