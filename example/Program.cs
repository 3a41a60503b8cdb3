using System;

namespace Example
{
	/// <summary>
	/// The one start of the program: each part is a library, so this does its caller's part.
	/// Usage: Example.exe &lt;part&gt; [args]
	/// </summary>
	static class Program
	{
		[STAThread]
		static int Main(string[] args)
		{
			string part = args.Length > 0 ? args[0] : "";
			switch (part)
			{
				case "parser":
					return ParserExample.Run(args);
				case "fdo":
					return FdoExample.Run(args);
				case "curve":
					return CurveExample.Run(args);
				case "reports":
					return ReportsExample.Run(args);
			}
			Console.Error.WriteLine("usage: Example.exe parser | fdo | curve | reports ...");
			return 1;
		}
	}
}
