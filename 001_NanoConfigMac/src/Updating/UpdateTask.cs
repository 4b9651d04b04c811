/*
 * Pairs a job kind with its untyped argument array for the updater's stack.
 */
namespace NanoConfig.Updating
{
    class UpdateTask
    {
        public UpdateTaskType TaskType;
        public object[] Arguments;
        public UpdateTask(UpdateTaskType type, object[] args)
        {
            TaskType = type;
            Arguments = args;
        }
    }
}
