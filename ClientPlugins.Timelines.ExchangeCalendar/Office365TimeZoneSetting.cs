/*
 * Two immutable records with value equality, each holding one time zone string.
 */
namespace ClientPlugins.Timelines.ExchangeCalendar;


public record Office365TimeZoneSetting(string TimeZone);

public record Office365TimeZoneSettingDto(string value);
