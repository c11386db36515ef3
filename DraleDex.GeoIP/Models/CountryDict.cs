using System.Collections.Generic;
using System.Globalization;

namespace DraleDex.GeoIP.Models;

public static class CountryDict
{
    private static readonly HashSet<string> EuCountries =
    [
        "AT", "BE", "BG", "HR", "CY", "CZ", "DK", "EE", "FI", "FR", "DE", "GR", "HU", "IE",
        "IT", "LV", "LT", "LU", "MT", "NL", "PL", "PT", "RO", "SK", "SI", "ES", "SE"
    ];

    public static string? GetCountryNameByCode(string? code)
    {
        if (string.IsNullOrWhiteSpace(code))
        {
            return null;
        }

        try
        {
            return new RegionInfo(code.Trim()).EnglishName;
        }
        catch (ArgumentException)
        {
            return null;
        }
    }

    public static bool IsEuCountry(string? code)
    {
        return code != null && EuCountries.Contains(code.Trim().ToUpperInvariant());
    }
}
