using System;
using DevExpress.CodeParser.VB;

namespace Example
{
	/// <summary>
	/// What a caller of the VB parser does with its public types.
	/// </summary>
	static class ParserExample
	{
		class Element : ICorruptedElement
		{
			public bool IsCorrupted { get { return true; } }
		}

		public static int Run(string[] args)
		{
			ICorruptedElement element = new Element();
			Console.WriteLine("IsCorrupted = {0}", element.IsCorrupted);
			Console.WriteLine("CreateElementType.None = {0}", (int)CreateElementType.None);
			Console.WriteLine("DeclaratorType.None = {0}", (int)DeclaratorType.None);
			Console.WriteLine("TypeDeclarationEnum.Module = {0}", (int)TypeDeclarationEnum.Module);
			return 0;
		}
	}
}
