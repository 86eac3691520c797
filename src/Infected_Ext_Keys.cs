// Keys of the outside services the game reaches.
public static class Infected_Ext_Keys
{
	public const string AdColony_zoneId = "YOUR_ADCOLONY_ZONE_ID";
}
