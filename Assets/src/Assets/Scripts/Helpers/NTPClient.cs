using System.Net.Sockets;
using System.Net;
using System.Threading.Tasks;
using System;
using System.Net.NetworkInformation;
using System.Diagnostics;
using System.Collections;

public static class NTPClient
{
    public static double DeltaTimeInSeconds { get; private set; }

    /// <summary>
    /// Waits a frame at a time for the query. On failure DeltaTimeInSeconds keeps its last value,
    /// which is 0 before any success.
    /// </summary>
    public static IEnumerator GetDeltaTime()
    {
        var netTime = GetNetworkTime("pool.ntp.org");

        while (!netTime.IsCompleted)
            yield return null;

        if (!netTime.Result.HasValue)
            yield break;

        // Positive when the local clock is behind network time; both sides are in local time.
        DeltaTimeInSeconds = (netTime.Result.Value - DateTime.Now).TotalSeconds;
    }

    static async Task<DateTime?> GetNetworkTime(string ntpServer = "pool.ntp.org")
    {
        if (string.IsNullOrEmpty(ntpServer))
            return null;
        try
        {
            // NTP message size - 16 bytes of the digest (RFC 2030)
            var ntpData = new byte[48];

            //LeapIndicator = 0 (no warning)
            //VersionNum = 3 (IPv4 only)
            //Mode = 3 (Client Mode)
            ntpData[0] = 0x1B;

            var endPoint = new IPEndPoint(Dns.GetHostEntry(ntpServer).AddressList[0], 123);

            var requestTime = Stopwatch.GetTimestamp();

            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                await socket.ConnectAsync(endPoint);
                socket.ReceiveTimeout = 5000;
                socket.Send(ntpData);

                // Timing restarts after Send, so only the wait for the reply is measured.
                requestTime = Stopwatch.GetTimestamp();

                socket.Receive(ntpData);

                requestTime = Stopwatch.GetTimestamp() - requestTime;
            }

            // Stopwatch ticks converted to DateTime ticks of 100 ns.
            var elapsedTicks = requestTime * TimeSpan.TicksPerSecond / Stopwatch.Frequency;


            //Offset to get to the "Transmit Timestamp" field (time at which the reply 
            //departed the server for the client, in 64-bit timestamp format."
            const byte serverReplyTime = 40;

            //Get the seconds part
            ulong intPart = (ulong)ntpData[serverReplyTime] << 24 | (ulong)ntpData[serverReplyTime + 1] << 16 | (ulong)ntpData[serverReplyTime + 2] << 8 | ntpData[serverReplyTime + 3];

            //Get the seconds fraction
            ulong fractPart = (ulong)ntpData[serverReplyTime + 4] << 24 | (ulong)ntpData[serverReplyTime + 5] << 16 | (ulong)ntpData[serverReplyTime + 6] << 8 | ntpData[serverReplyTime + 7];

            //Convert seconds and fraction to ticks
            var secondsTicks = (long)intPart * TimeSpan.TicksPerSecond;
            // The fraction counts units of 2^-32 s: 0x80000000 gives 5,000,000 ticks, half a
            // second.
            var fractionalTicks = ((long)fractPart * TimeSpan.TicksPerSecond) >> 32;

            // NTP seconds count from the epoch built here; half the measured wait is added as the
            // one-way delay.
            var networkDateTime = new DateTime(1900, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks(secondsTicks + fractionalTicks + elapsedTicks / 2);

            return networkDateTime.ToLocalTime();
        }
        catch
        {
            // Any failure, such as DNS, the 5 s receive timeout or a socket error, gives null.
            return null;
        }
    }
}
