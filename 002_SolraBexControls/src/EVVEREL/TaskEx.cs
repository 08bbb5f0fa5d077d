using System;
using System.Threading.Tasks;

namespace EVVEREL
{
    /// <summary>Task helpers; each hands on to Task.</summary>
    public static class TaskEx
    {
        public static Task<T> FromResult<T>(T result)
        {
            return Task.FromResult(result);
        }

        public static Task Run(Func<Task> function)
        {
            return Task.Run(function);
        }

        /// <summary>
        /// -1 waits forever; any other negative value throws ArgumentOutOfRangeException.
        /// </summary>
        public static Task Delay(int iMilliseconds)
        {
            return Task.Delay(iMilliseconds);
        }
    }
}
