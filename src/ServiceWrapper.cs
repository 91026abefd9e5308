namespace KactusDiscovery
{
    using System.ServiceModel;

    /// <summary>
    /// Creates the WCF client channel to the application server at net.tcp://valueA:valueB/KNmProacWCF.
    /// The contract requires a session, so the binding is NetTcpBinding, without security.
    /// </summary>
    public class ServiceWrapper<T>
    {
        public ServiceWrapper(string valueA, string valueB)
        {
            var binding = new NetTcpBinding(SecurityMode.None);
            var address = new EndpointAddress("net.tcp://" + valueA + ":" + valueB + "/KNmProacWCF");
            Channel = new ChannelFactory<T>(binding, address).CreateChannel();
        }

        public T Channel { get; private set; }
    }
}
