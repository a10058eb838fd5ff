using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a WCF channel of type T to the application server at
    /// net.tcp://{servidor}:{puerto}/{nombre del contrato}.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string servidor, string puerto)
        {
            // net.tcp gives the session the contract requires; Mono has no Windows security.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + servidor + ":" + puerto + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
