/*
 * A progress record that workers update in place: the current operation, error text, and the OU,
 * user and group counts.
 */
namespace RDS
{
    class WorkerStatus
    {
        public WorkerOperation Operation;
        public string Error;
        public int OUCount;
        public int UserCount;
        public int GroupCount;

        public WorkerStatus()
        {
            OUCount = UserCount = GroupCount = 0;
        }
    }
}
