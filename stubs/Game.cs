// A plain stand-in for the game that loads the mod, with just the members that the mod, the example
// and the tests use. The three patched methods do the game's own plain work.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

/// <summary>
/// Minimal game types for the mod to run against: buffs live in a set and custom variables in a
/// dictionary that reads 0 for unset names, vehicle properties read as an empty string when
/// missing, and the three methods kept from inlining compute their results directly, e.g. core 90 F
/// with outside 70 F gives 88 F after one update.
/// </summary>
public static class Constants
{
    public static readonly VersionInformation cVersionInformation = new VersionInformation();
}

public class VersionInformation
{
    public string LongString = "stand-in game";
}

public interface IModApi
{
    void InitMod(Mod _modInstance);
}

public class Mod
{
}

public class Entity
{
    public int entityId;
    public int entityClass;
}

public class EntityAlive : Entity
{
    public Entity AttachedToEntity;
    public EntityBuffs Buffs = new EntityBuffs();
    public float inWaterPercent;

    /// <summary>Whether the entity stands under a roof.</summary>
    public bool sheltered;
}

public class EntityPlayerLocal : EntityAlive
{
    /// <summary>Weather rain and immersion together, at most 1.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public float GetWetnessRate()
    {
        return Math.Min(1f, WeatherManager.rain + inWaterPercent);
    }
}

public class EntityVehicle : Entity
{
    public Vehicle vehicle = new Vehicle();
}

public class Vehicle
{
    public DynamicProperties Properties = new DynamicProperties();
}

public class DynamicProperties
{
    public readonly Dictionary<string, string> Values = new Dictionary<string, string>();

    public string GetString(string _name)
    {
        return Values.TryGetValue(_name, out string value) ? value : "";
    }
}

public class EntityClass
{
    public static readonly Dictionary<int, EntityClass> list = new Dictionary<int, EntityClass>();

    public string entityClassName;
}

public class EntityBuffs
{
    private readonly HashSet<string> buffs = new HashSet<string>();
    private readonly Dictionary<string, float> cvars = new Dictionary<string, float>();

    public bool HasBuff(string _name)
    {
        return buffs.Contains(_name);
    }

    public void AddBuff(string _name)
    {
        buffs.Add(_name);
    }

    public void RemoveBuff(string _name, bool _netSync)
    {
        buffs.Remove(_name);
    }

    public float GetCustomVar(string _name)
    {
        return cvars.TryGetValue(_name, out float value) ? value : 0f;
    }

    public void SetCustomVar(string _name, float _value, bool _netSync)
    {
        cvars[_name] = _value;
    }
}

public class PlayerEntityStats
{
    public EntityAlive m_entity;
    public float CoreTemp;

    /// <summary>Moves the core temperature up to 2 F toward the outside temperature.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateWeatherStats(bool godMode)
    {
        CoreTemp = Utils.FastMoveTowards(CoreTemp, m_entity.Buffs.GetCustomVar("_outsidetemp"), 2f);
    }
}

public static class EntityStats
{
    public static bool WeatherSurvivalEnabled = true;
}

public static class WeatherManager
{
    public static bool inWeatherGracePeriod;
    public static float rain;
}

public static class Utils
{
    public static float FastMoveTowards(float _from, float _to, float _maxDelta)
    {
        return _from + Math.Clamp(_to - _from, -_maxDelta, _maxDelta);
    }
}

public class MinEventParams
{
    public BuffValue Buff;
}

public class BuffValue
{
    public BuffClass BuffClass;
}

public class BuffClass
{
    public string Name;
}

public class IsSheltered
{
    public EntityAlive target;
    public bool invert;

    /// <summary>The target's own shelter state, turned round by invert.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool IsValid(MinEventParams _params)
    {
        return target != null && target.sheltered != invert;
    }
}
