using System.ServiceModel;
namespace KactusDiscovery
{
	public class ServiceWrapper<T>
	{
		public T Channel { get; private set; }

		public ServiceWrapper(string pStServidor, string pStPuerto)
		{
			NetTcpBinding loBinding = new NetTcpBinding(SecurityMode.None);
			// The path drops the first letter of T's name: IKNmRrtraWCF gives /KNmRrtraWCF.
			EndpointAddress loDireccion = new EndpointAddress("net.tcp://" + pStServidor + ":" + pStPuerto + "/" + typeof(T).Name.Substring(1));
			Channel = new ChannelFactory<T>(loBinding, loDireccion).CreateChannel();
		}
	}
}
