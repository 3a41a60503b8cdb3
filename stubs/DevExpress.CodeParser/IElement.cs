// Stand-in for the parser library's own type DevExpress.CodeParser.IElement, which no registry
// serves. ICorruptedElement extends it and nothing calls a member of it, so it declares none.
namespace DevExpress.CodeParser
{
	public interface IElement
	{
	}
}
