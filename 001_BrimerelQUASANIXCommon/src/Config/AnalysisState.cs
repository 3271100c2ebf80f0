/*
 * Ten analysis states numbered 0 to 9 by declaration, followed by NUM_ANALYSIS_STATES, which
 * equals 10, the count of states.
 */
namespace Brimerel.QUASANIX.Common.Config
{
    public enum AnalysisState
    {
        IS_IDLING = 0,
        IS_DOWNLOADING,
        IS_ACQUIRING,
        IS_WAITING_FOR_CONTACT_CLOSURE,
        IS_WAITING_FOR_INLET,
        IS_PREPARING_FOR_RUN,
        IS_READY_FOR_RUN,
        IS_SESSION_START,
        IS_POST_RUN,
        IS_SESSION_END,
        NUM_ANALYSIS_STATES
    }

}
