/// <summary>
/// Gold packs valued 0 to 5; the numbers in their names are not their values.
/// </summary>
public enum GoldPack
{
	Pack25,
	Pack50,
	Pack100,
	Pack200,
	Pack500,
	Pack1000
}
