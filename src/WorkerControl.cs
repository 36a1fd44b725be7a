/*
 * Carries a stop flag that SignalStop sets and workers poll with IsStop.
 */
namespace RDS
{
    public class WorkerControl
    {
        bool Stop;
        public void SignalStop()
        {
            Stop = true;    
        }
        public bool IsStop()
        {
            return Stop;
        }
    }
}
