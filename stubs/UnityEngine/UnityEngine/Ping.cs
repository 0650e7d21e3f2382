// Stand-in for Unity's Ping (UnityEngine): a real ICMP echo, sent in the background when made.
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace UnityEngine
{
    public sealed class Ping
    {
        System.Net.NetworkInformation.Ping sender = new System.Net.NetworkInformation.Ping();
        volatile bool answered;

        public Ping(string address)
        {
            Task.Run(async () =>
            {
                try
                {
                    PingReply reply = await sender.SendPingAsync(address, 5000).ConfigureAwait(false);
                    answered = reply.Status == IPStatus.Success;
                }
                catch (Exception) { }
            });
        }

        // True once an answer has come back.
        public bool isDone => answered;

        public void DestroyPing()
        {
            sender?.Dispose();
            sender = null;
        }
    }
}
