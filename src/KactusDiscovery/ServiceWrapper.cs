using System;
using System.ServiceModel;
namespace KactusDiscovery
{
    /// <summary>
    /// Builds a session channel of contract T to net.tcp://valueA:valueB/GarteLorWCF, where valueA
    /// is the server's host name and valueB its port. Each wrapper makes a new channel; an earlier
    /// one is left as it is.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(String valueA, String valueB)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/GarteLorWCF"));
            Channel = factory.CreateChannel();
        }
    }
}
