// Does the game's part: loads the mod, seats a local player in a vehicle and ticks the weather.
// Arguments: vehicle class name, the vehicle's twcClimateControl property, outside temperature (F),
// starting core temperature (F), immersion 0..1, and a buff name for the shelter check.
using System;
using System.Globalization;

IModApi mod = new BabyWarlockM6ClimateControl.ModApi();
mod.InitMod(new Mod());

EntityClass.list[1] = new EntityClass { entityClassName = args[0] };
var vehicle = new EntityVehicle { entityId = 2, entityClass = 1 };
vehicle.vehicle.Properties.Values["twcClimateControl"] = args[1];

var player = new EntityPlayerLocal
{
    entityId = 1,
    AttachedToEntity = vehicle,
    inWaterPercent = float.Parse(args[4], CultureInfo.InvariantCulture)
};
player.Buffs.SetCustomVar("_outsidetemp", float.Parse(args[2], CultureInfo.InvariantCulture), true);
var stats = new PlayerEntityStats
{
    m_entity = player,
    CoreTemp = float.Parse(args[3], CultureInfo.InvariantCulture)
};

void Tick(string when)
{
    stats.UpdateWeatherStats(false);
    Console.WriteLine(when + ": core " + stats.CoreTemp + " F, cabin "
        + player.Buffs.GetCustomVar(".twcCabinTemp") + " F, buffTwcClimateControl "
        + player.Buffs.HasBuff("buffTwcClimateControl"));
}

for (int tick = 1; tick <= 3; tick++)
{
    Tick("tick " + tick);
}

var shelter = new IsSheltered { target = player };
Console.WriteLine("wetness rate " + player.GetWetnessRate() + ", sheltered from " + args[5] + " "
    + shelter.IsValid(new MinEventParams
    {
        Buff = new BuffValue { BuffClass = new BuffClass { Name = args[5] } }
    }));

player.AttachedToEntity = null;
Tick("out of the vehicle");
