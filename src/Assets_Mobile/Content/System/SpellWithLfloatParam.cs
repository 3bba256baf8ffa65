// A parameter value of another spell that a spell parameter adds to.
public class SpellWithLfloatParam
{
	public SpellKind Spell;
	public SpellParamKind Param;
	public lfloat Value;
}
