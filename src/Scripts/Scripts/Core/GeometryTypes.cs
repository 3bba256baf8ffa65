/*
 * Level-scaled numbers built from Curve lists. lfloat evaluates a quadratic in (level − 1) and
 * adds every matching Curve term. nfloat instead returns the first Curve that covers the level.
 * lfloat keeps its coefficients only in the form produced by the EncodeA/B/C linear maps, and
 * DecodeA/B/C invert them on each evaluation, so the constructor inputs come back up to float
 * rounding.
 */
using System;
using System.Collections.Generic;



public class lfloat : List<Curve>
{
    public static float lfloatA1 = -2.345f;
    public static float lfloatA2 = 16.865f;

    public static float lfloatB1 = 1.6976f;
    public static float lfloatB2 = -4.35f;

    public static float lfloatC1 = 0.3112f;
    public static float lfloatC2 = 234.9898f;

    /// <summary>
    /// Stored in encoded form; assign only through EncodeA/B/C, or the decode step will produce
    /// different values.
    /// </summary>
    float a, b, c;

    public lfloat(lfloat lf)
        : base(lf)
    {
        a = lf.a;
        b = lf.b;
        c = lf.c;
    }

    public lfloat(float _a, float _b, float _c = 0)
    {
        a = EncodeA(_a);
        b = EncodeB(_b);
        c = EncodeC(_c);
    }

    public lfloat()
    {
        a = EncodeA(0);
        b = EncodeB(0);
        c = EncodeC(0);
    }

    static float EncodeC(float x)
    {
        return x * lfloatC1 + lfloatC2;
    }

    static float DecodeC(float x)
    {
        return (x - lfloatC2) / lfloatC1;
    }

    static float EncodeB(float x)
    {
        return x * lfloatB1 + lfloatB2;
    }

    static float DecodeB(float x)
    {
        return (x - lfloatB2) / lfloatB1;
    }

    static float EncodeA(float x)
    {
        return x * lfloatA1 + lfloatA2;
    }

    static float DecodeA(float x)
    {
        return (x - lfloatA2) / lfloatA1;
    }

    public static float GetValue(lfloat a, int level)
    {
        // A null lfloat evaluates to 0 at every level.
        if (a == null)
            return 0;

        return a.GetValue(level);
    }

    public static int GetIntValue(lfloat a, int level)
    {
        if (a == null) 
            return 0;

        return a.GetIntValue(level);
    }

    public float GetValue(int level, DifficultyLevel? df = null)
    {

        float add = 0;
        // The difficulty is the explicit argument if given, otherwise the session player's,
        // otherwise None with a log line. All matching curve terms are summed.
        foreach (var c in this)
        {
            if (df != null)
                add += c.GetValue(level, df.Value);
            else if (Session.sessionPlayer != null)
                add += c.GetValue(level, Session.sessionPlayer.DifficultyLevel);
            else
            {
                UnityEngine.Debug.Log("No Session.sessionPlayer for lfloat");
                add += c.GetValue(level, DifficultyLevel.None);
            }
        }
        // Example: built as lfloat(10, 2, 0.5), level 3 gives 10 + 2 × 2 + 0.5 × 4 = 16, plus any
        // curve terms.
        return DecodeA(a) + DecodeB(b) * (level - 1) + DecodeC(c) * (level - 1) * (level - 1) + add;
    }

    public static lfloat Clone(lfloat original)
    {
        if (original == null)
            return null;
        return original.Clone();
    }

    public lfloat Clone()
    {
        // The base copy constructor copies the curve list, so the clone can add or remove curves
        // independently but shares the same Curve objects.
        return new lfloat(this) { a = this.a, b = this.b, c = this.c };
    }

    public int GetIntValue(int level, DifficultyLevel? df = null)
    {
        return this.GetValue(level, df).CeilToInt();
    }

    /// <summary>
    /// Scales by the level-1 value. Example: koef 0.1, level 3, maxLevel 10 gives add = 0.2. From
    /// maxLevel upward the factor uses level instead of level − 1, and at level 0 or below it uses
    /// half the rate.
    /// </summary>
    public static float ApplyKoef(lfloat param, float koef, int level, int maxLevel)
    {
        float add;
        if (level >= maxLevel)
            add = koef * level;
        else if (level <= 0)
            add = koef / 2 * (level - 1);
        else
            add = koef * (level - 1);

        return GetValue(param, level) + GetValue(param, 1) * add;
    }

    /// <summary>
    /// Produces a constant: a equals x while b and c are 0, so every level yields x plus nothing,
    /// since the curve list is empty.
    /// </summary>
    public static implicit operator lfloat(float x)
    {
        return new lfloat() { a = EncodeA(x), b = EncodeB(0), c = EncodeC(0) };
    }
}

public class nfloat : List<Curve>
{
    public int? GetIntValue(int level)
    {
        // The first curve whose range and difficulty match wins, with later overlapping curves
        // ignored. The difficulty is read from Session.sessionPlayer, which must be set.
        foreach (var c in this)
        {
            int? res = c.GetNullableValue(level, Session.sessionPlayer.DifficultyLevel);
            if (res != null)
                return res;
        }
        return null;
    }
}
