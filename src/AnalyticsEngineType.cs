/*
 * Numbers analytics engine kinds from 1, so CV_ENGINE_EXTRACTOR is 2 and CV_PY_ANALYTICS is 4.
 */
namespace DM2WebDB
{
    public enum AnalyticsEngineType
    {
        CV_ENGINE_ANALYTICS = 1,
        CV_ENGINE_EXTRACTOR,
        CV_ENGINE_DRILL,
        CV_PY_ANALYTICS
    };
}
