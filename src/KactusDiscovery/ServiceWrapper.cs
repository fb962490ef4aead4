using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Builds the WCF client channel of type T at net.tcp://{serverAddress}/{serviceName}:
    /// serverAddress is the application server's host and port, serviceName the service's name.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string serverAddress, string serviceName)
        {
            var factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                                                new EndpointAddress("net.tcp://" + serverAddress + "/" + serviceName));
            Channel = factory.CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
