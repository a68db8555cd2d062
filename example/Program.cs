using System;
using System.IO;
using System.Text;

// Reads input lines through GetIo and GetCharacter, checks each with CheckLine (empty lines are
// not allowed here, keywords are), echoes it through ForwardToIoThird, then finds a
// solid-solution root.
internal static unsafe class Program
{
	private static void Main()
	{
		MemoryStream stdin = new MemoryStream();
		Console.OpenStandardInput().CopyTo(stdin);
		byte[] bytes = stdin.ToArray();
		fixed (byte* data = bytes)
		{
			StandardLibrary.cc input = new StandardLibrary.cc { data = data, size = (ulong)bytes.Length };
			StandardLibrary.cb output = new StandardLibrary.cb();
			PHRQ_io io = new PHRQ_io { input = &input, output = &output };
			Phreeqc phreeqc = new Phreeqc { io = &io };
			while (true)
			{
				StringBuilder line = new StringBuilder();
				int c;
				while ((c = Module1.GetCharacter(Module1.GetIo(&phreeqc))) != -1 && c != 10)
				{
					line.Append((char)c);
				}
				if (c == -1 && line.Length == 0)
				{
					Console.WriteLine("end of input: CheckLine = " + Module1.CheckLine(&phreeqc, null, 0, 1, 1, 1));
					break;
				}
				fixed (byte* text = Encoding.UTF8.GetBytes(line + "\0"))
				{
					int allowed = Module1.CheckLine(&phreeqc, (sbyte*)text, 0, 1, 1, 1);
					Module1.ForwardToIoThird(&phreeqc);
					Console.WriteLine("  CheckLine = " + allowed);
				}
			}
		}
		Console.WriteLine("ScanForRoot(a0 = 2, a1 = 0.5, kc = 3, kb = 1, xcaq = 0.5, xbaq = 0.4) = " + Module1.ScanForRoot(null, 2.0, 0.5, 3.0, 1.0, 0.5, 0.4));
	}
}
