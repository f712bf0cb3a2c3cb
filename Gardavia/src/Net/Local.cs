/*
 * Chooses a local port within an inclusive range. It collects the ports the machine already uses
 * for the chosen protocol and hands them, with the range, to RandomNum.RandomInt.
 */
using Gardavia.GardaviaMath;
using System.Net;
using System.Net.NetworkInformation;

namespace Gardavia.Net
{
    public class Local
    {
        /// <summary>
        /// 获取空闲端口 PortType 1:表示TCP,2:表示UDP,NetPortType
        /// </summary>
        public static int GetIdelPort(int PortType, int Min, int Max)
        {
            // Both ends are inclusive, so Min 5000 and Max 5002 cover 5000, 5001 and 5002.
            var ranges = new MathRange<int>
            {
                Min = Min,
                Max = Max,
                IncludeMax = true,
                IncludeMin = true
            };
            var GlobalProperties = IPGlobalProperties.GetIPGlobalProperties();
            List<int> usedPort = [];
            // Only 2 selects UDP; 1 and any other value fall to default and count TCP listeners
            // plus the local ports of open TCP connections, so a port may appear twice in the
            // list.
            switch (PortType)
            {
                default:
                    IPEndPoint[] ActiveTcpListeners = GlobalProperties.GetActiveTcpListeners();
                    TcpConnectionInformation[] ActiveTcpConnections = GlobalProperties.GetActiveTcpConnections();
                    usedPort.AddRange(ActiveTcpListeners.Select(x => x.Port));
                    usedPort.AddRange(ActiveTcpConnections.Select(x => x.LocalEndPoint.Port));
                    break;
                case 2:
                    IPEndPoint[] ActiveUdpListeners = GlobalProperties.GetActiveUdpListeners();
                    usedPort.AddRange(ActiveUdpListeners.Select(x => x.Port));
                    break;
            }
            return RandomNum.RandomInt(ranges, usedPort);
        }
    }
}
