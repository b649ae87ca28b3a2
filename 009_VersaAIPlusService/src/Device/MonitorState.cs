/*
 * Two run states for a monitor: stopped as zero and running as one.
 */
namespace VersaAIPlusService.Device
{
    public enum MonitorState
    {
        Stoped = 0,
        Running = 1
    }
}
