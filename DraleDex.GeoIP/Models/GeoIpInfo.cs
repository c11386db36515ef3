/*
 * Holds a deserialized geolocation result. The country name and EU membership are recomputed from
 * the GeoIpCountry code through CountryDict on every read.
 */
using System.Collections.Generic;

namespace DraleDex.GeoIP.Models;

public class GeoIpInfo
{
    public List<string>? GeoIpLanguages { get; set; }
    public string? GeoIpCountry { get; set; }

    public string? GeoIpCountryName => CountryDict.GetCountryNameByCode(GeoIpCountry);
    public bool IsEUCountry => CountryDict.IsEuCountry(GeoIpCountry);
}
