using System;
using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Opens a WCF channel of type T to the application server at
    /// net.tcp://{valueA}:{valueB}/{nombre del contrato}, valueA being the host and valueB the port.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public T Channel { get; private set; }

        public ServiceWrapper(string valueA, string valueB)
        {
            // net.tcp gives the session the contract requires; Mono has no Windows security.
            ChannelFactory<T> factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/" + typeof(T).Name));
            Channel = factory.CreateChannel();
        }
    }
}
