/*
 * Names the declarator kinds, including query and aggregate forms, plus None.
 */
namespace DevExpress.CodeParser.VB {
	public enum DeclaratorType {
		Const,
		Dim,
		Static,
		QueryIdent,
		CanAggregateFunction,
		CanAggregateElement,
		None
	}
}
