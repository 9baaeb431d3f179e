/*
 * Names the execution states as shared string constants: Done, WaitToExecute, Started and Error.
 */
namespace Installer
{
    public class ExecutionResult
    {
        public ExecutionResult()
        {

        }

        
        public static string Done = "Done";
        public static string WaitToExecute = "WaitToExecute";
        public static string Started = "Started";
        public static string Error = "Error";
    }
}
