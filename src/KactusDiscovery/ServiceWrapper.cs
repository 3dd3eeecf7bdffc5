using System;
using System.ServiceModel;
namespace KactusDiscovery
{
    /// <summary>
    /// Builds a session channel of contract T to net.tcp://host:port/GarteLorWCF, the application
    /// server's host name and port. Each wrapper makes a new channel; an earlier one is left as it
    /// is.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(String host, String port)
        {
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + host + ":" + port + "/GarteLorWCF"));
            Channel = factory.CreateChannel();
        }
    }
}
