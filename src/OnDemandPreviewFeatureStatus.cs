/*
 * Defines three on-demand preview levels: never 0, allowed 1 and always 2.
 */
namespace DM2WebDB
{
    public enum OnDemandPreviewFeatureStatus
    {
        never = 0,
        allowed = 1,
        always = 2
    }
}
