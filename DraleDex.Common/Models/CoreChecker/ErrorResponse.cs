/*
 * Groups the checker's errors into five lists by JSON key: regular, picky, premium, premium picky
 * and recommendation errors.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace DraleDex.Common.Models.CoreChecker;

public struct ErrorResponse
{
    [JsonProperty("errors")]
    public List<Error> Errors;

    [JsonProperty("pickyErrors")]
    public List<Error> PickyErrors;

    [JsonProperty("premiumErrors")]
    public List<Error> PremiumErrors;

    [JsonProperty("premiumPickyErrors")]
    public List<Error> PremiumPickyErrors;    
    
    [JsonProperty("recommendationErrors")]
    public List<Error> RecommendationErrors;

    /// <summary>
    /// Summarizes four list counts and leaves recommendation errors out; each list is dereferenced,
    /// so a list left null by a missing key throws here.
    /// </summary>
    public override readonly string ToString()
    {
        return $"Errors: {Errors.Count} | Picky Errors: {PickyErrors.Count} | Premium Errors: {PremiumErrors.Count} | Premium Picky Errors: {PremiumPickyErrors.Count}";
    }
}
