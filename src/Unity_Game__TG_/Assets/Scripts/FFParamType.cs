/// <summary>Type of a free flight parameter (FFParam): a location, a weather preset value or a custom item</summary>
/// <description>Items before ItemCameraStartunlocked are shown as "ITEM" when offered for unlocking</description>
public enum FFParamType
{
	LocationDefault,
	LocationRunway,
	LocationAirport,
	LocationInFlight,
	LocationEngON,
	LocationEngOFF,
	LocationTransported,

	PresetSeason,
	PresetWindStrength,
	PresetWindDirection,
	PresetLightningFrequency,

	ItemPlanePackages,
	ItemLivery,
	ItemColor,
	ItemRefuelProbe,
	ItemRefuelE42,
	ItemRefuelXV40,
	ItemTruckPackages,
	Item4x4Parachute,
	ItemAPCParachute,
	ItemPlatformTrailer,
	ItemAPVTRC700,
	ItemAPVAPC600,
	ItemAPV4x4,
	ItemAutoPilot,
	ItemCargoHook,
	ItemAutoReturn,

	ItemCameraStartunlocked,
	ItemSearchCamera,
}
