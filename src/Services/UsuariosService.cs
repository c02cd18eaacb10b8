/*
 * Calls the remote ASMX API to log in and to check that the API answers. Each call builds a new
 * HttpClient, sends device identity and the API key as request headers, and issues a GET to an
 * endpoint appended to the base URL from Configuracion.URLServicioAPI(). Neither method lets an
 * exception escape. HTTP failures and exceptions are reported to App Center Crashes and returned
 * as a response object with IsSuccess false and a Message.
 */
using TorvaRen.SYDALOR.Helpers;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace TorvaRen.SYDALOR.Services
{
    /// <summary>
    /// Holds no state; each call gathers its own headers and URL, so calls are independent of one
    /// another.
    /// </summary>
    public class UsuariosService
    {
         
        public UsuariosService()
        {
                       
        }

        /// <summary>
        /// Credentials travel only as the Usuario and Password headers of the GetAcceso GET. On a
        /// 2xx status the server's JSON is returned as deserialized, so IsSuccess and Message then
        /// come from the server.
        /// </summary>
        public async Task<ResponseUsuario> Login(string usuario,string password)
        {
            try
            { 
                var request = new Request();

                var requestString = JsonConvert.SerializeObject(request);

                var content = new StringContent(requestString, Encoding.UTF8, "application/json");

                var client = new HttpClient();

                // Device identifier and version go on every call so the server can tell which
                // terminal is asking.
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());
               
                client.DefaultRequestHeaders.Add("Usuario", usuario);
                client.DefaultRequestHeaders.Add("Password", password);
                client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");

                Configuracion configuracionApi = new Configuracion(); 

                // The endpoint name is appended after /API.asmx/; a base URL B gives
                // B/API.asmx/GetAcceso.
                var urlApi = @$"{configuracionApi.URLServicioAPI()}/API.asmx/{"GetAcceso"}";

                var response = await client.GetAsync(urlApi);

                // IsSuccessStatusCode is true only for 2xx statuses; anything else takes the
                // failure branch below.
                if (response.IsSuccessStatusCode)
                {
                    ResponseUsuario? usuarioResponse = JsonConvert.DeserializeObject<ResponseUsuario>(await response.Content.ReadAsStringAsync());
                    return usuarioResponse;


                }
                else
                {
                    var respTXT = await response.Content.ReadAsStringAsync();
                    // The log text joins the method, endpoint, status, requested URI and response
                    // body with " # ", so the failure can be diagnosed from App Center.
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("UsuariosService # Login # "  + "GetAcceso" + " # " + response.StatusCode.ToString() + " # " + response.RequestMessage?.RequestUri + " # " + respTXT));

                    var resultado = new ResponseUsuario();

                    resultado.IsSuccess = false;
                    // For a 401 the caller sees "Unauthorized ## " followed by the URL built
                    // above.
                    resultado.Message = response.StatusCode.ToString() + " ## " + urlApi;

                    return resultado;

                }

            }
            catch (Exception ex)
            {
                // Network errors, malformed JSON and rejected header values all end here; the
                // caller gets the exception message instead of an exception.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);

                var resultado = new ResponseUsuario();

                resultado.IsSuccess = false;
                resultado.Message = ex.Message;
                return resultado; 

            }
        }

        /// <summary>
        /// Checks reachability by calling GetVersionAPI without user credentials. Any 2xx status
        /// counts as success, and the response body is not read.
        /// </summary>
        public async Task<Response> Test()
        {
            try
            {
                var request = new Request();

                var requestString = JsonConvert.SerializeObject(request);

                var content = new StringContent(requestString, Encoding.UTF8, "application/json");

                var client = new HttpClient();

                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");

                Configuracion configuracionApi = new Configuracion();

                var urlApi = @$"{configuracionApi.URLServicioAPI()}/API.asmx/{"GetVersionAPI"}";

                var response = await client.GetAsync(urlApi);

                if (response.IsSuccessStatusCode)
                {
                    var resultado = new Response();

                    resultado.IsSuccess = true;
                    // A fixed message, not the server's reply, is returned on success.
                    resultado.Message = "Test Correcto";

                    return resultado;


                }
                else
                {
                    var respTXT = await response.Content.ReadAsStringAsync();
                    Microsoft.AppCenter.Crashes.Crashes.TrackError(new Exception("UsuariosService # Login # " + "GetAcceso" + " # " + response.StatusCode.ToString() + " # " + response.RequestMessage?.RequestUri + " # " + respTXT));

                    // A ResponseUsuario can be returned as the Response result only because it is
                    // assignable to Response.
                    var resultado = new ResponseUsuario();

                    resultado.IsSuccess = false;

                    resultado.Message = response.StatusCode.ToString() + " ## " + urlApi;
                    return resultado;

                }

            }
            catch (Exception ex)
            {
                // Any exception, including an unreachable host, becomes IsSuccess false with the
                // exception message.
                Microsoft.AppCenter.Crashes.Crashes.TrackError(ex);
                var resultado = new ResponseUsuario();

                resultado.IsSuccess = false;

                resultado.Message = ex.Message; 

                return resultado;

            }
        }

    }
}
