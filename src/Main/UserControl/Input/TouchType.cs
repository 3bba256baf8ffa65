/**
 * Конфигурация тачей, указывает тип инпута, в который приходит тач
 * @see TouchInputTypes
 */
public enum TouchType
{
	/** Палец */
	Finger,

	/** ЛКМ */
	MouseLeft,

	/** ПКМ */
	MouseRight
}
