/*
 * An abstract TCP specialization of Transporter that adds no members of its own.
 */
using System.Net.Sockets;

namespace ConnectLayer
{
    public abstract class TransportTcp : Transporter
    {
    }
}
