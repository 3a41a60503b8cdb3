/*
 * Names the kinds of expression element to create, with None for none.
 */
namespace DevExpress.CodeParser.VB {
	public enum CreateElementType {
		ElementReferenceExpression,
		TypeReferenceExpression,
		ArrayCreationExpression,
		ObjectCreationExpression,
		DelegateCreationExpression,
		None
	}
}
