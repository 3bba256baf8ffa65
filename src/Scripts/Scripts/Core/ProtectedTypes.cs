using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;

// Protected numbers: the value never sits plainly in memory. It is kept encoded with the keys
// GlobalSetup.pintRandom1-4 together with a check copy encoded the other way round; when
// GlobalSetup.CheckMemoryHacking is on, a value changed behind the encoding (the two copies no
// longer agree) raises pint.WasHacked, which GameLogic.WasHacked reports.

public struct pint : IFormattable, IEquatable<pint>
{
    // Set once a protected value (pint, pfloat, mfloat) was found changed in memory.
    public static bool WasHacked { get; private set; }

    int a, b;

    public pint(int value)
    {
        a = EncodeA(value);
        b = EncodeB(value);
    }

    static int EncodeA(int x)
    {
        unchecked { return (x ^ GlobalSetup.pintRandom1) + GlobalSetup.pintRandom2; }
    }

    static int DecodeA(int x)
    {
        unchecked { return (x - GlobalSetup.pintRandom2) ^ GlobalSetup.pintRandom1; }
    }

    static int EncodeB(int x)
    {
        unchecked { return (x + GlobalSetup.pintRandom3) ^ GlobalSetup.pintRandom4; }
    }

    internal static void ReportHacking(string what)
    {
        if (!WasHacked)
            Debug.LogError("Memory hacking detected: a protected " + what + " was changed");
        WasHacked = true;
    }

    public int GetValue()
    {
        // an untouched default(pint) holds 0
        if (a == 0 && b == 0)
            return 0;
        int value = DecodeA(a);
        if (GlobalSetup.CheckMemoryHacking && EncodeB(value) != b)
            ReportHacking("int");
        return value;
    }

    // The form saves hold (JsonFx writes and reads it): the value masked and signed with
    // JsonHelper.SaveRandom, checked on reading while JsonHelper.CheckSave is on.
    public string p
    {
        get { return JsonHelper.Seal(GetValue()); }
        set { this = new pint(JsonHelper.Unseal(value)); }
    }

    public static implicit operator int(pint x)
    {
        return x.GetValue();
    }

    public static implicit operator pint(int x)
    {
        return new pint(x);
    }

    public bool Equals(pint other)
    {
        return GetValue() == other.GetValue();
    }

    public override bool Equals(object obj)
    {
        return obj is pint && Equals((pint)obj);
    }

    public override int GetHashCode()
    {
        return GetValue();
    }

    public override string ToString()
    {
        return GetValue().ToString();
    }

    public string ToString(string format, IFormatProvider formatProvider)
    {
        return GetValue().ToString(format, formatProvider);
    }
}

public class pfloat : IFormattable
{
    [StructLayout(LayoutKind.Explicit)]
    struct FloatBits
    {
        [FieldOffset(0)] public float f;
        [FieldOffset(0)] public int i;
    }

    readonly int a, b;

    public pfloat(float value)
    {
        int bits = new FloatBits { f = value }.i;
        unchecked
        {
            a = (bits ^ GlobalSetup.pintRandom2) + GlobalSetup.pintRandom3;
            b = (bits + GlobalSetup.pintRandom4) ^ GlobalSetup.pintRandom1;
        }
    }

    public float GetValue()
    {
        int bits;
        unchecked
        {
            bits = (a - GlobalSetup.pintRandom3) ^ GlobalSetup.pintRandom2;
            if (GlobalSetup.CheckMemoryHacking && ((bits + GlobalSetup.pintRandom4) ^ GlobalSetup.pintRandom1) != b)
                pint.ReportHacking("float");
        }
        return new FloatBits { i = bits }.f;
    }

    public static implicit operator float(pfloat x)
    {
        return ReferenceEquals(x, null) ? 0f : x.GetValue();
    }

    public static implicit operator pfloat(float x)
    {
        return new pfloat(x);
    }

    public override string ToString()
    {
        return GetValue().ToString();
    }

    public string ToString(string format, IFormatProvider formatProvider)
    {
        return GetValue().ToString(format, formatProvider);
    }
}

// A protected float with timed modifiers (speed buffs and slows): the base value combined with
// every modifier still running, the way the MMode says.
public class mfloat
{
    public class Modifier
    {
        public float value;
        public float endTime;

        public Modifier(float value, float endTime)
        {
            this.value = value;
            this.endTime = endTime;
        }

        public bool IsExpired()
        {
            return Time.time >= endTime;
        }
    }

    pfloat baseValue;
    readonly MMode mode;
    readonly List<Modifier> modifiers = new List<Modifier>();

    public mfloat(float baseValue, MMode mode)
    {
        this.baseValue = baseValue;
        this.mode = mode;
    }

    public void SetBaseValue(float value)
    {
        baseValue = value;
    }

    public Modifier AddModifier(float value, float duration)
    {
        var modifier = new Modifier(value, Time.time + duration);
        modifiers.Add(modifier);
        return modifier;
    }

    public void RemoveModifier(Modifier modifier)
    {
        modifiers.Remove(modifier);
    }

    public float GetValue()
    {
        modifiers.RemoveAll(m => m.IsExpired());
        float value = baseValue;
        if (modifiers.Count == 0)
            return value;

        float sum = 0, product = 1, max = float.MinValue, min = float.MaxValue;
        foreach (var m in modifiers)
        {
            sum += m.value;
            product *= m.value;
            max = Mathf.Max(max, m.value);
            min = Mathf.Min(min, m.value);
        }

        switch (mode)
        {
            case MMode.AddAll: return value + sum;
            case MMode.AddMax: return value + max;
            case MMode.AddMin: return value + min;
            case MMode.SelectMax: return max;
            case MMode.SelectMin: return min;
            case MMode.MultiplyAll: return value * product;
            case MMode.MultiplyMax: return value * max;
            case MMode.MultiplyMin: return value * min;
        }
        return value;
    }
}
