/*
 * NewDetoursNode starts in Unknow, and RunTest skips only Fault.
 */
namespace Syvidor.Core
{
    public enum NodeState
    {
        Unknow,
        Fault,
        FaultFree
    }
}
