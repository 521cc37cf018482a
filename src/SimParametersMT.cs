/*
 * Holds run settings as static fields shared by the whole program. SimManager reads them when it
 * sends parameters and builds the data name, so they must be set before StartSimulations runs.
 */
namespace MicroTubule_FrontEnd
{
    internal class SimParametersMT
    {
        public static bool parallelExecFlag, autoNameFlag, recDataFlag;
        public static int mtLength, dimerCount, dimerAffinityLevel, deHydMin, deHydMax, brownForceMax, gtpCount, gtpTransMin, gtpTransMax;
        public static int trialsCounts, startTrials, assignedTrial, maxBreakIter, currentTrials, instanceIntervals, threadCntr, iterDura;
        public static float b2_Prob, b4_Prob, b3_Prob, b1_Prob;
        public static string zones, targetsCount, Obs, saveFileName, configSaveName, configMasterString, dataSaveName, dataSavePathInitial, dataSavePathFinal;
    }
}
