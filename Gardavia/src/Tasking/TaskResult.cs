/*
 * Mutable holder pairing a Task with a success flag, an exception and a message.
 */
using System;
using System.Threading.Tasks;

namespace Gardavia.Tasking
{
    public class TaskResult
    {
        public Task Task { get; set; }
        public bool Success { get; set; } 
        public Exception Exception { get; set; } 
        public string Message { get; set; } = string.Empty;
    }
}
