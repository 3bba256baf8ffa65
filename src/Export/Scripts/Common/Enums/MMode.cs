/// <summary>
/// Eight modes pairing Add, Select or Multiply with All, Max or Min; there is no SelectAll.
/// </summary>
public enum MMode
{
	AddAll,
	AddMax,
	AddMin,
	SelectMax,
	SelectMin,
	MultiplyAll,
	MultiplyMax,
	MultiplyMin
}
