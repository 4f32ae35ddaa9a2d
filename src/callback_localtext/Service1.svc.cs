/*
 * Handles the callback operation by relaying the request body to a downstream API and recording
 * the exchange. The request is serialized to JSON, and two log rows are inserted, one under the
 * incoming URI and one under the downstream URL, with their ids kept. After the API call, the
 * reply is written to an Excel log and stored against both ids, then returned as the operation's
 * result. Any exception is rethrown unchanged, so a failed database or logging step ends the call
 * without a reply.
 */
using System;
using System.Collections;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Script.Serialization;


namespace callback_localtext
{
    public  class Service1 : IService1
    {
        public string dropreq(Request request)
        {

            string inputResponse = string.Empty;
            string outputResponse = string.Empty;
            // When the "apiUrl" setting is absent, a fixed default address is used.
            string apiUrl = System.Configuration.ConfigurationManager.AppSettings["apiUrl"] ?? "https://callbackapi.example/api/solus/callback_localtext_delrep";
            APIRequest req=new APIRequest();
            Hashtable has=new Hashtable();
            DAL dl = new DAL();

            string folderPath = @"E:\svcuser\callback_excel\";
            try
            {
                ExcelLogger logger = new ExcelLogger(folderPath);
                inputResponse = new JavaScriptSerializer().Serialize(request);

                //send input response

                string sentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                has.Clear();
                // The incoming URI comes from the current operation context, which exists only
                // while a service call is running.
                has.Add("@RequestUri", System.ServiceModel.OperationContext.Current.IncomingMessageHeaders.To.ToString());
                has.Add("@RequestMessage", inputResponse);
                
                // Both ids are kept so the SP_UpdateLogs steps can attach the reply to these rows;
                // an empty result gives id 0.
                int request_logid = dl.execute_sprc_with_return("sp_TPA_InsertServiceLog", has);
                has.Clear();
                has.Add("@RequestUri", apiUrl);
                has.Add("@RequestMessage", inputResponse);
                
                int API_logid = dl.execute_sprc_with_return("sp_TPA_InsertServiceLog", has);

                //API CALL

                // On failure callApi gives false and the exception message: that message is still
                // logged below and returned, but under 502 Bad Gateway, not as a successful reply.
                if (!req.callApi(apiUrl, inputResponse, ref outputResponse))
                    System.ServiceModel.Web.WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.BadGateway;
                // Removes every "200_" occurrence, wherever it sits in the text, before the reply
                // is logged and returned.
                outputResponse = outputResponse.Replace("200_", "");

                //send output response 
                string receivedTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                logger.LogRequestResponse(inputResponse, outputResponse, apiUrl, sentTime, receivedTime);


                has.Clear();
                has.Add("@Id", request_logid);
                has.Add("@ResMessage", outputResponse);
                dl.execute_sprc("SP_UpdateLogs", has);

                has.Clear();
                has.Add("@Id", API_logid);
                has.Add("@ResMessage", outputResponse);
                dl.execute_sprc("SP_UpdateLogs", has);

            }
            catch (Exception)
            {
                throw;
            }
            return outputResponse;
        }

    }
}
