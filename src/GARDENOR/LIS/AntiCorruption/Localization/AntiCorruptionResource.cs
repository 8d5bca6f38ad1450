/*
 * Empty marker type; the managers' IStringLocalizer<AntiCorruptionResource> uses it to select the
 * localized texts for their error keys.
 */
namespace GARDENOR.LIS.AntiCorruption.Localization;

public class AntiCorruptionResource
{
}
