/*
 * The result of a connection test (Match.CheckReachable asks the service to connect back to a port).
 */
namespace thrts.Network.Hasse
{
    public class TestConnectResult
    {
        public enum FailedReason
        {
            None,
            Unreachable,
            TimeOut
        }
    }
}
