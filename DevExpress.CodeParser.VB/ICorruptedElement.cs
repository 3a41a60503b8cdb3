/*
 * Marks an element that can report whether it is corrupted.
 */
namespace DevExpress.CodeParser.VB {
	public interface ICorruptedElement: IElement
	{
		bool IsCorrupted { get; }
	}
}
