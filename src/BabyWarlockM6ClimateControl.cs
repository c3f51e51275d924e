/*
 * Harmony patches that treat a player riding a climate-controlled vehicle as inside a sheltered
 * cabin: core temperature is pulled toward a cabin set point, wetness comes only from immersion in
 * water, and the burnt forest, desert and snow hazard checks see the player as sheltered. Init,
 * reached through ModApi.InitMod, applies the three patch classes one by one and logs which took
 * hold. Every patch asks InCabin, which decides once per vehicle class id and caches the answer in
 * byClass. The temperature patch also adds and removes the signpost buff and resets
 * cleanAirLogged, the set the shelter patch uses to log each hazard once per cabin stay.
 */
using HarmonyLib;
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// M6: climate control. While a player rides a climate-controlled vehicle, the cabin holds the
/// player's core temperature toward its own set point, keeps weather wetness out and shelters the
/// player from the burnt forest, desert and snow hazards.
/// </summary>
public static class BabyWarlockM6ClimateControl
{
    private const string HarmonyId = "com.babywarlock.sevendays.m6.climate_control";

    /// <summary>The signpost buff held while the player is in a climate-controlled cabin.</summary>
    internal const string BuffName = "buffTwcClimateControl";

    /// <summary>The cabin temperature, read back by the debug trace.</summary>
    internal const string CabinCvar = ".twcCabinTemp";

    /// <summary>
    /// InCabin compares this property's value with "true" ignoring case; any other value or no
    /// property leaves the vehicle uncontrolled unless its class name is in BuiltIn.
    /// </summary>
    internal const string PropertyName = "twcClimateControl";

    /// <summary>Vehicles that are climate controlled without the vehicle property.</summary>
    private static readonly HashSet<string> BuiltIn = new HashSet<string>(StringComparer.Ordinal)
    {
        "bwVehicleM6Performance"
    };

    /// <summary>Biome hazard buffs the cabin shelters from.</summary>
    internal static readonly HashSet<string> HazardBuffs = new HashSet<string>(
        StringComparer.OrdinalIgnoreCase)
    {
        "buffBurnt_Hazard", "buffDesert_Hazard", "buffSnow_Hazard"
    };

    /// <summary>
    /// Hazard buff names already logged as sheltered, compared ignoring case; cleared when the
    /// signpost buff comes off so the next cabin stay logs again.
    /// </summary>
    private static readonly HashSet<string> cleanAirLogged = new HashSet<string>(
        StringComparer.OrdinalIgnoreCase);

    /// <summary>Result by vehicle class id, once.</summary>
    private static readonly Dictionary<int, bool> byClass = new Dictionary<int, bool>();

    private static Harmony harmony;
    /// <summary>
    /// Latch so only the first failure of the temperature postfix is logged; it is never reset.
    /// </summary>
    private static bool tickFailed;

    public static void Init()
    {
        string version = Constants.cVersionInformation.LongString;

        try
        {
            harmony = new Harmony(HarmonyId);

            var on = new List<string>();
            var off = new List<string>();

            // Each part is patched on its own; on and off collect the labels for the summary line.
            Apply(typeof(CabinTemperaturePatch), "cabin temperature", on, off);
            Apply(typeof(DryCabinPatch), "dry cabin", on, off);
            Apply(typeof(BiomeExposurePatch), "clean air (burnt forest, desert, snow)", on, off);

            // With nothing patched, only the warning is written and the summary is skipped.
            if (on.Count == 0)
            {
                Debug.LogWarning("[BabyWarlock] M6 climate control disabled on "
                    + version + ": no part could be patched.");
                return;
            }

            Debug.Log("[BabyWarlock] M6 climate control active on " + version + ": "
                + string.Join(", ", on.ToArray())
                + "; the wasteland's fallout and the storms untouched; radiation halved by"
                + " Config/buffs.xml." + (off.Count > 0
                    ? " Off: " + string.Join(", ", off.ToArray()) + "." : ""));
        }
        catch (Exception e)
        {
            // Reached for failures outside Apply, such as constructing the Harmony instance.
            Debug.LogWarning("[BabyWarlock] M6 climate control disabled: " + e.Message);
        }
    }

    /// <summary>One part at a time, so a failure against a later build costs only its own
    /// feature and says so.</summary>
    private static void Apply(
        Type patch, string what, List<string> on, List<string> off)
    {
        try
        {
            // A throw here lands the label in off, while parts patched earlier stay in place.
            harmony.CreateClassProcessor(patch).Patch();
            on.Add(what);
        }
        catch (Exception e)
        {
            off.Add(what);
            Debug.LogWarning("[BabyWarlock] M6 climate control: feature off on this game build: "
                + what + " (" + e.GetType().Name + ": " + e.Message + ")");
        }
    }

    internal static bool InCabin(EntityAlive entity)
    {
        // A null entity, or one not attached to an EntityVehicle, is never in a cabin.
        EntityVehicle vehicle = entity == null
            ? null
            : entity.AttachedToEntity as EntityVehicle;

        if (vehicle == null)
        {
            return false;
        }

        bool controlled;

        // After the first lookup the cached answer is returned, so a later change to the class or
        // its property is not seen.
        if (!byClass.TryGetValue(vehicle.entityClass, out controlled))
        {
            EntityClass cls;
            // An unknown class id yields an empty name, which is not in BuiltIn, so only the
            // property can make it controlled.
            string className = EntityClass.list.TryGetValue(vehicle.entityClass, out cls)
                && cls != null
                    ? cls.entityClassName
                    : "";

            string property = vehicle.vehicle != null && vehicle.vehicle.Properties != null
                ? vehicle.vehicle.Properties.GetString(PropertyName)
                : null;

            controlled = BuiltIn.Contains(className)
                || string.Equals(property, "true", StringComparison.OrdinalIgnoreCase);

            byClass[vehicle.entityClass] = controlled;
        }

        return controlled;
    }

    /// <summary>The cabin's set point: 65 F, rising up to 70 F as the outside goes from 30 F to
    /// 100 F.</summary>
    internal static float SetPoint(float outside)
    {
        // Outside 65 F gives (65 - 30) / 70 = 0.5, so 65 + 2.5 = 67.5 F; below 30 F the clamp
        // holds 65 F, above 100 F it holds 70 F.
        return 65f + 5f
            * Mathf.Clamp01((outside - 30f) / 70f);
    }

    internal static void TickFailed(Exception error)
    {
        if (!tickFailed)
        {
            tickFailed = true;

            Debug.LogWarning("[BabyWarlock] M6 climate control: "
                + error.GetType().Name + ": " + error.Message);
        }
    }

    /// <summary>
    /// Game entry point; InitMod only forwards to Init.
    /// </summary>
    public sealed class ModApi : IModApi
    {
        public void InitMod(Mod _modInstance)
        {
            Init();
        }
    }

    [HarmonyPatch(typeof(PlayerEntityStats), "UpdateWeatherStats")]
    private static class CabinTemperaturePatch
    {
        private static void Prefix(PlayerEntityStats __instance, out float __state)
        {
            // Keeps the core temperature from before the game's weather update, so the postfix
            // works from that value rather than the game's new one.
            __state = __instance.CoreTemp;
        }

        /// <summary>
        /// Harmony binds godMode by name to the patched method's parameter.
        /// </summary>
        private static void Postfix(
            PlayerEntityStats __instance, float __state, bool godMode)
        {
            try
            {
                EntityAlive entity = __instance.m_entity;

                if (entity == null || entity.Buffs == null)
                {
                    return;
                }

                bool inCabin = InCabin(entity);
                bool buffed = entity.Buffs.HasBuff(BuffName);

                // Outside a cabin the buff is removed once and the log set is cleared; a player
                // never buffed is left untouched.
                if (!inCabin)
                {
                    if (buffed)
                    {
                        entity.Buffs.RemoveBuff(BuffName, true);
                        cleanAirLogged.Clear();

                        Debug.Log("[BabyWarlock] M6 climate control off for entity "
                            + entity.entityId + ".");
                    }

                    return;
                }

                float outside = entity.Buffs.GetCustomVar("_outsidetemp");
                float setPoint = SetPoint(outside);

                // The cvar holds the rounded set point, so 67.5 is stored as 68 by Mathf.Round.
                entity.Buffs.SetCustomVar(CabinCvar, Mathf.Round(setPoint), true);

                if (!buffed)
                {
                    entity.Buffs.AddBuff(BuffName);

                    Debug.Log("[BabyWarlock] M6 climate control on for entity " + entity.entityId
                        + " in " + (entity.AttachedToEntity != null
                            ? entity.AttachedToEntity.entityId.ToString()
                            : "?")
                        + ": outside " + outside.ToString("0") + " F, cabin "
                        + setPoint.ToString("0.0") + " F.");
                }

                // In god mode, with weather survival off or in the grace period, the game's own
                // temperature stands, though the buff and cabin cvar are still set.
                if (godMode || !EntityStats.WeatherSurvivalEnabled
                    || WeatherManager.inWeatherGracePeriod
                    || entity.Buffs.HasBuff("god"))
                {
                    return;
                }

                // Starts from the pre-update value and moves toward the set point with a step of
                // 1, then copies the result into the "_coretemp" cvar so buffs reading it see the
                // cabin value.
                __instance.CoreTemp = Utils.FastMoveTowards(__state, setPoint, 1f);
                entity.Buffs.SetCustomVar("_coretemp", __instance.CoreTemp, true);
            }
            catch (Exception e)
            {
                TickFailed(e);
            }
        }
    }

    /// <summary>In the cabin, only actual immersion in water makes the player wet.</summary>
    [HarmonyPatch(typeof(EntityPlayerLocal), "GetWetnessRate")]
    private static class DryCabinPatch
    {
        private static void Postfix(EntityPlayerLocal __instance, ref float __result)
        {
            if (InCabin(__instance))
            {
                // The game's rate is replaced by the square of the immersion share: half submerged
                // gives 0.5 squared = 0.25, fully dry gives 0, so rain adds nothing.
                __result = Mathf.Pow(__instance.inWaterPercent, 2f);
            }
        }
    }

    /// <summary>The biome hazard buffs count a player in the cabin as sheltered.</summary>
    [HarmonyPatch(typeof(IsSheltered), "IsValid")]
    private static class BiomeExposurePatch
    {
        private static void Postfix(
            IsSheltered __instance, MinEventParams _params, ref bool __result)
        {
            // Checks that are not tied to a buff are left with the game's result.
            if (_params == null || _params.Buff == null || _params.Buff.BuffClass == null)
            {
                return;
            }

            string buffName = _params.Buff.BuffClass.Name;

            if (buffName == null || !HazardBuffs.Contains(buffName))
            {
                return;
            }

            // Targets other than the local player keep the game's answer.
            EntityPlayerLocal player = __instance.target as EntityPlayerLocal;

            if (player != null && InCabin(player))
            {
                // Gives true for a plain check and false for an inverted one, so either way the
                // requirement reads the player as sheltered.
                __result = !__instance.invert;

                // HashSet.Add returns false for a name already present, so each hazard is logged
                // once until the set is cleared.
                if (cleanAirLogged.Add(buffName))
                {
                    Debug.Log("[BabyWarlock] M6 climate control: clean air, the cabin shelters "
                        + buffName + " for entity " + player.entityId + ".");
                }
            }
        }
    }
}
