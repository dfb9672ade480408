using System.ServiceModel;

namespace KactusDiscovery
{
    /// <summary>
    /// Canal net.tcp hacia el servicio T del servidor de aplicaciones:
    /// net.tcp://{server}:{port}/{nombre del contrato sin la I inicial}
    /// </summary>
    public class ServiceWrapper<T>
    {
        private readonly ChannelFactory<T> factory;

        public ServiceWrapper(string server, string port)
        {
            // Drops the first character of the contract name: IKGnPafexWCF becomes the path
            // KGnPafexWCF.
            string servicio = typeof(T).Name.Substring(1);
            factory = new ChannelFactory<T>(new NetTcpBinding(SecurityMode.None),
                new EndpointAddress("net.tcp://" + server + ":" + port + "/" + servicio));
        }

        public T Channel
        {
            // Every read creates a new channel, so callers keep the one they get.
            get { return factory.CreateChannel(); }
        }
    }
}
