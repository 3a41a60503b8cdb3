namespace InputCurve
{
	/// <summary>
	/// The kind of a data column: the X column's kind decides how the graph reads and labels it.
	/// </summary>
	public enum ColType
	{
		number,
		date,
		datetime,
		time
	}
}
