/*
 * Declares one operation that takes a Request as a JSON POST body at the given URI template and
 * returns JSON.
 */
using System.ServiceModel;
using System.ServiceModel.Web;

namespace callback_localtext
{
    [ServiceContract]
  public  interface IService1
    {
        [OperationContract]
        [WebInvoke(Method = "POST",UriTemplate = "/ESB_callback_localtext_delrep",
            RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        string dropreq(Request  request);
    }




}
