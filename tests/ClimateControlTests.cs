using System;
using System.IO;
using Xunit;

/// <summary>
/// Loads the mod once, as the game does, then drives the stand-in's patched methods so that
/// Harmony's real patches run. The tests of this one class run one after another.
/// </summary>
public class ClimateControlTests
{
    private static readonly string loadLog;
    /// <summary>
    /// Seat takes the next id and never resets it, so ids only grow across the run.
    /// </summary>
    private static int nextClassId = 1000;

    static ClimateControlTests()
    {
        // Console output is redirected only around InitMod and restored before loadLog is read, so
        // later output goes back to the real console.
        TextWriter console = Console.Out;
        var log = new StringWriter();
        Console.SetOut(log);
        new BabyWarlockM6ClimateControl.ModApi().InitMod(new Mod());
        Console.SetOut(console);
        loadLog = log.ToString();
    }

    /// <summary>Seats a local player, 90 F at 100 F outside, in a vehicle of a class id of its own,
    /// since InCabin caches by class id.</summary>
    private static PlayerEntityStats Seat(string className, string property)
    {
        int classId = nextClassId++;
        EntityClass.list[classId] = new EntityClass { entityClassName = className };

        var vehicle = new EntityVehicle { entityId = classId, entityClass = classId };

        // Null leaves the property unset, so only the class name can make the vehicle a cabin.
        if (property != null)
        {
            vehicle.vehicle.Properties.Values["twcClimateControl"] = property;
        }

        var player = new EntityPlayerLocal { entityId = 1, AttachedToEntity = vehicle };
        // At 100 F outside, SetPoint gives 70 F, the cabin temperature the tests expect.
        player.Buffs.SetCustomVar("_outsidetemp", 100f, true);
        return new PlayerEntityStats { m_entity = player, CoreTemp = 90f };
    }

    private static bool Sheltered(EntityAlive target, string buff, bool invert = false)
    {
        var check = new IsSheltered { target = target, invert = invert };
        return check.IsValid(new MinEventParams
        {
            Buff = new BuffValue { BuffClass = new BuffClass { Name = buff } }
        });
    }

    [Fact]
    public void LoadPatchesAllThreePartsAndLogsThemActive()
    {
        Assert.Contains("[BabyWarlock] M6 climate control active on stand-in game: cabin temperature,"
            + " dry cabin, clean air (burnt forest, desert, snow);", loadLog);
        Assert.DoesNotContain("Off:", loadLog);
    }

    [Fact]
    public void CabinStepsCoreTowardSetPointAndGettingOutRemovesTheBuff()
    {
        PlayerEntityStats stats = Seat("bwVehicleM6Performance", null);
        EntityAlive player = stats.m_entity;

        stats.UpdateWeatherStats(false);

        // Core starts at 90 F with a 70 F set point, so one tick in the cabin moves it down by one
        // degree.
        Assert.Equal(89f, stats.CoreTemp);
        Assert.Equal(89f, player.Buffs.GetCustomVar("_coretemp"));
        Assert.Equal(70f, player.Buffs.GetCustomVar(".twcCabinTemp"));
        Assert.True(player.Buffs.HasBuff("buffTwcClimateControl"));

        player.AttachedToEntity = null;
        stats.UpdateWeatherStats(false);

        Assert.False(player.Buffs.HasBuff("buffTwcClimateControl"));
        // Out of the vehicle, core moves away from the set point to 91 F.
        Assert.Equal(91f, stats.CoreTemp);
    }

    [Fact]
    public void CabinWetsOnlyByImmersion()
    {
        var player = (EntityPlayerLocal)Seat("bwVehicleM6Performance", null).m_entity;
        player.inWaterPercent = 0.5f;
        WeatherManager.rain = 0.3f;

        try
        {
            // With immersion 0.5 and rain 0.3, the cabin gives 0.25 and open air gives 0.8.
            Assert.Equal(0.25f, player.GetWetnessRate());

            player.AttachedToEntity = null;
            Assert.Equal(0.8f, player.GetWetnessRate());
        }
        finally
        {
            // Rain is static, so it is reset even if an assertion fails.
            WeatherManager.rain = 0f;
        }
    }

    [Fact]
    public void CabinShieldsFromHazards()
    {
        EntityAlive player = Seat("bwVehicleM6Performance", null).m_entity;

        Assert.True(Sheltered(player, "buffDesert_Hazard"));
    }

    [Theory]
    [InlineData(0f, 65f)]
    [InlineData(30f, 65f)]
    [InlineData(65f, 67.5f)]
    [InlineData(100f, 70f)]
    [InlineData(130f, 70f)]
    public void SetPointRisesFrom65To70BetweenThirtyAndHundred(float outside, float expected)
    {
        Assert.Equal(expected, BabyWarlockM6ClimateControl.SetPoint(outside));
    }

    [Theory]
    [InlineData("TRUE", true)]
    [InlineData("false", false)]
    [InlineData(null, false)]
    public void VehiclePropertyTrueInAnyCaseMakesACabin(string property, bool expected)
    {
        EntityAlive player = Seat("otherVehicle", property).m_entity;

        Assert.Equal(expected, BabyWarlockM6ClimateControl.InCabin(player));
    }

    [Theory]
    [InlineData("godMode")]
    [InlineData("god")]
    [InlineData("survival off")]
    [InlineData("grace period")]
    public void CoreIsLeftToTheGameWhereItRules(string reason)
    {
        PlayerEntityStats stats = Seat("bwVehicleM6Performance", null);
        EntityAlive player = stats.m_entity;

        // "god" adds the buff, and "godMode" is passed to UpdateWeatherStats as its argument.
        if (reason == "god")
        {
            player.Buffs.AddBuff("god");
        }

        EntityStats.WeatherSurvivalEnabled = reason != "survival off";
        WeatherManager.inWeatherGracePeriod = reason == "grace period";

        try
        {
            stats.UpdateWeatherStats(reason == "godMode");
        }
        finally
        {
            EntityStats.WeatherSurvivalEnabled = true;
            WeatherManager.inWeatherGracePeriod = false;
        }

        // Core moves from 90 to 92 F, not toward 70, yet the cabin temperature and buff are still
        // set.
        Assert.Equal(92f, stats.CoreTemp);
        Assert.Equal(70f, player.Buffs.GetCustomVar(".twcCabinTemp"));
        Assert.True(player.Buffs.HasBuff("buffTwcClimateControl"));
    }

    [Fact]
    public void CleanAirKeepsTheGameResultOtherwise()
    {
        EntityAlive player = Seat("bwVehicleM6Performance", null).m_entity;
        // This entity shares the vehicle but is not a local player, so it is not sheltered.
        var other = new EntityAlive { AttachedToEntity = player.AttachedToEntity };

        // Inverted, a hazard the cabin shields from gives false.
        Assert.False(Sheltered(player, "buffSnow_Hazard", invert: true));
        Assert.False(Sheltered(player, "buffInfection"));
        Assert.False(Sheltered(other, "buffBurnt_Hazard"));
    }
}
