/*
 * Delegate types for client add, remove, timeout and timeout-resume callbacks.
 */
using System.Collections.Generic;

namespace thrts.Network
{
    public delegate void OnAddClient(int id, string ipAddr);
    public delegate void OnRemoveClient(int id);

    public delegate void OnTimeoutClients(List<int> ids);
    public delegate void OnResumeTimeout();
}
