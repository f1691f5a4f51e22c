/*
 * A web service contract with one operation, sent by POST by default, that maps an IP address
 * string to a location.
 */
using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Web;

namespace Calranex.Pulse.WebService
{
	[ServiceContract]
	public interface ILocationService
	{
		[OperationContract]
		[WebInvoke]
		IPAddressLocation GetLocationofIPAddress(string address);
	}
}
