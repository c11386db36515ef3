/*
 * Describes one language variant, keyed by LanguageVariantId, that points to its language both as
 * an object and by id.
 */
using System.ComponentModel.DataAnnotations;

namespace DraleDex.Common.Models;

public class LanguageVariant
{
    [Key]
    public string LanguageVariantId { get; set; }
    public string LanguageNameDescription { get; set; }

    public Language Languages { get; set; }

    public string LanguageID { get; set; }
}
