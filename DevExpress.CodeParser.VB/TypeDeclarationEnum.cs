/*
 * Names the kinds of type declaration, including Module besides class, struct and interface.
 */
namespace DevExpress.CodeParser.VB {
	public enum TypeDeclarationEnum {
		Class,
		Struct,
		Interface,
		Module
	}
}
