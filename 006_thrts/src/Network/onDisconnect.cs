/*
 * Two parameterless delegates for network disconnect and quit events.
 */
namespace thrts.Network
{
    public delegate void OnDisconnectNetwork();
    public delegate void OnQuitNetwork();
}
