/*
 * Hands one NodeService to the Windows service manager, blocking until it stops.
 */
using System.ServiceProcess;

namespace Zalrivex.Skyline.Converter.NodeService
{
    internal static class Program
    {
        private static void Main()
        {
            ServiceBase.Run(new ServiceBase[] { new NodeService() });
        }
    }
}
