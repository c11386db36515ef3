namespace DraleDex.CoreChecker.Helpers.Model;

/// <summary>
/// Preferred variant per language, named as the core reads them
/// </summary>
internal class CoreLanguageVariants
{
    public string en = string.Empty;
    public string de = string.Empty;
    public string ca = string.Empty;
    public string pt = string.Empty;
}
