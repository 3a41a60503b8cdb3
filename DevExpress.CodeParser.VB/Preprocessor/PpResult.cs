/*
 * A three-state preprocessor outcome, adding Invalid beside True and False.
 */
namespace DevExpress.CodeParser.VB.Preprocessor {
	public enum PpResult {
		True,
		False,
		Invalid
	}
}
