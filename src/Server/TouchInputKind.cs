/**
 * На какой объект навелись
 * @see TouchInput
 */
public enum TouchInputKind
{
	/** Не на чем */
	None,

	/** Нажали на абсолютную позицию, напрямую конвертится в мировые */
	AbsolutePosition,

	/** Нажали на позицию, указанную в графе (Move by graph) */
	GraphPosition,

	/** Нажали на юнита или здание */
	Attackable,

	/** Нажали на ячейку */
	Slot,
	/// <summary>
	/// Graph is an alias that shares the value 2 with GraphPosition.
	/// </summary>
	Graph = GraphPosition
}
