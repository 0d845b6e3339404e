/*
 * Lists analysis script parameter keys, from scriptPath to EmailTitle. None has an explicit value,
 * so each member's number is its position, 0 through 24, and inserting a member shifts every later
 * one.
 */
namespace DM2WebDB
{
    public enum AnalysisScriptParam
    {
        scriptPath,
        sparsity ,
        qua,
        numTopic,
        numTermPerTopic,
        ngMin,
        ngMax,
        termLen,
        numDocTraining,
        startIdx,
        groupby,
        sourceServer,
        qpath,
        sourceCore,
        destinationServer,
        destinationCore,
        numIterTest,
        topNTermSolrUpdate,
        docProbFilter,
        training,
        testIterNum,
        fields,
        sort,
        fromP,
        EmailTitle
    };
}
