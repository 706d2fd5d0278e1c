/*
 * Restart command that holds FunctionId_RestartServer in a public field named functionId, not in a
 * property named function as the other messages do.
 */
namespace QuataVik
{
    public class OperateRestartServer
    {
        public FunctionId functionId;

        public OperateRestartServer()
        {
            this.functionId = FunctionId.FunctionId_RestartServer;
        }
    }
}
