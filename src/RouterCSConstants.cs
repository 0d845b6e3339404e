/*
 * Defines router component constants whose values overlap: 1 and 2 each name two members, so
 * converting 1 or 2 back to a name may give either one.
 */
namespace DM2WebDB
{
    public enum RouterCSConstants
    {
        CV_COMPONENT_ROUTERCOMMCELL = 1047,
        CV_COMPONENT_ROUTERCOMMCELL_CS_TYPE = 1048,

        // proxy component subtypes
        CV_COMPONENT_ROUTERCS = 1,
        CV_COMPONENT_REMOTECS_FOR_ROUTER_CS = 2,

        CV_COMPONENT_REDIRECTION_RULES = 1,
        CV_COMPONENT_REDIRECTION_DOMAINS = 2
    }
}
