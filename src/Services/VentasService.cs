/*
 * Client for the sales-order endpoints of the remote ASMX API. It lists orders, reads order lines,
 * and reads, inserts, deletes and marks as processed the expedition lines recorded on the
 * terminal. Every method follows one pattern: a new HttpClient with API key, selected company,
 * session user and password, and device identity headers; a URL made from
 * Configuracion.URLServicioAPI(), the endpoint and a query string; then a GET, or a POST when
 * inserting. On success the body passes through Utils.RemplazaCadenaNullJson before Newtonsoft
 * deserialization. Non-2xx statuses and exceptions go to App Center Crashes and come back as
 * IsSuccess false.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using TorvaRen.SYDALOR.Helpers;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using TorvaRen.SYDALOR.Models.Ventas;

namespace TorvaRen.SYDALOR.Services
{
    /// <summary>
    /// Holds no state. Company, user and password are read from Utils at call time, so a change of
    /// selected company or session applies from the next request on.
    /// </summary>
    public class VentasService
    {

        /// <summary>
        /// Lists sales orders. With the default true the query string gets
        /// SoloConLineasPendientes=1; with false no filter parameter is sent and the choice is left
        /// to the server.
        /// </summary>
        public async Task<ResponsePedidoVenta> GetPedidos(bool verSoloConLineasPendientes = true)
        {
            try
            {

                var request = new Request();

                var requestString = JsonConvert.SerializeObject(request);

                var content = new StringContent(requestString, Encoding.UTF8, "application/json");

                // The collection initializer adds ApiKey while the client is built; the headers
                // below go into the same DefaultRequestHeaders collection.
                var client = new HttpClient() { DefaultRequestHeaders = { { "ApiKey", "YOUR_API_KEY" } } }; 

                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());

                // Session credentials are sent as plain headers on every sales request, the same
                // way Login sends them.
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());

                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());


                Configuracion configuracionApi = new Configuracion();
                var cadenaAPI = @$"{configuracionApi.URLServicioAPI()}/API.asmx/{"GetPedidosVenta"}";
                
                if (verSoloConLineasPendientes)
                {
                    // This is the first query parameter, hence the "?"; the resulting URL ends in
                    // GetPedidosVenta?SoloConLineasPendientes=1.
                    cadenaAPI += $"?SoloConLineasPendientes=1";
                }
               
                var response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {

                    // The raw body is first passed through Utils.RemplazaCadenaNullJson and then
                    // deserialized. Whatever the server put in the JSON, including its own
                    // IsSuccess, is returned as is.
                    var pedidos = JsonConvert.DeserializeObject<ResponsePedidoVenta>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));
                    
                    return pedidos;
                }
                else
                {
                    // The log line carries the built URL, the serialized Request, the status and
                    // the URI actually requested, but not the response body.
                    Crashes.TrackError(new Exception("VentasService # GetPedidos # " + cadenaAPI + " # " + requestString + " # " + response.StatusCode.ToString() + " # " + response.RequestMessage?.RequestUri ));

                    var resultado = new ResponsePedidoVenta();

                    resultado.IsSuccess = false;
                    // Here Message is only the status name, for example "InternalServerError" for
                    // a 500, without the URL that Login adds.
                    resultado.Message = response.StatusCode.ToString();

                    return resultado;

                }

            }
            catch (Exception ex)
            {
                // Exceptions from the session lookups, header validation, the network or
                // deserialization all end here as a failure result.
                Crashes.TrackError(ex);
                var resultado = new ResponsePedidoVenta();

                resultado.IsSuccess = false;
                resultado.Message = ex.Message;

                return resultado;

            }
        }

        /// <summary>
        /// Reads the lines of one order. The filter parameter is sent only when all lines are
        /// wanted. For order 42 with bVerTodasLasLineas true the query is
        /// ?IDPedido=42&amp;SoloConLineasPendientes=0; with false it is just ?IDPedido=42, and the
        /// server picks the filter.
        /// </summary>
        public async Task<ResponseLineasPedidoVenta> GetLineasPedido(int iIDPedido,bool bVerTodasLasLineas)
        {
            try
            {

                var request = new Request();

                var requestString = JsonConvert.SerializeObject(request);

                var content = new StringContent(requestString, Encoding.UTF8, "application/json");

                var client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");

                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());

                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());

                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());


                Configuracion configuracionApi = new Configuracion();

                // IDPedido always opens the query string, so any further parameter must start with
                // "&".
                var cadenaAPI = @$"{configuracionApi.URLServicioAPI()}/API.asmx/{"GetPedidoVentaLineas"}?IDPedido="+ iIDPedido.ToString();

                if (bVerTodasLasLineas)
                {
                    // Appended with "&" because "?" was already used for IDPedido.
                    cadenaAPI = cadenaAPI + "&SoloConLineasPendientes=0";
                }


                var response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {

                    // Same post-processing as every read here: RemplazaCadenaNullJson on the raw
                    // text, then deserialization into the lines response type.
                    var lineasPedidos = JsonConvert.DeserializeObject<ResponseLineasPedidoVenta>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));

                    return lineasPedidos;


                }
                else
                {
                    // Failure log uses the same " # "-separated layout as the other methods,
                    // tagged with this method's name.
                    Crashes.TrackError(new Exception("VentasService # GetLineasPedido # " + cadenaAPI + " # " + requestString + " # " + response.StatusCode.ToString() + " # " + response.RequestMessage?.RequestUri));

                    var resultado = new ResponseLineasPedidoVenta();

                    resultado.IsSuccess = false;
                    resultado.Message = response.StatusCode.ToString();
                    return resultado;

                }

            }
            catch (Exception ex)
            {
                // Turns any exception into IsSuccess false carrying ex.Message, so callers must
                // test IsSuccess rather than catch.
                Crashes.TrackError(ex);
                var resultado = new ResponseLineasPedidoVenta();

                resultado.IsSuccess = false;
                resultado.Message = ex.Message;
                return resultado;

            }
        }

        /// <summary>
        /// Reads the expedition lines recorded on the terminal. With no argument IDPedido=-1 is
        /// sent; what -1 selects is decided by the server.
        /// </summary>
        public async Task<ResponseExpedicionPedidoVenta> GetLineasExpedidasTerminal(int IDPedido = -1)
        {
            try
            {

                var request = new Request();

                var requestString = JsonConvert.SerializeObject(request);

                var content = new StringContent(requestString, Encoding.UTF8, "application/json");

                var client = new HttpClient() { DefaultRequestHeaders = { { "ApiKey", "YOUR_API_KEY" } } };

                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());

                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());

                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());


                Configuracion configuracionApi = new Configuracion();

                var cadenaAPI = @$"{configuracionApi.URLServicioAPI()}/API.asmx/{"GetLineasExpedidasVentaTerminal"}";

                // The order id is always added, so the request never goes out without an IDPedido
                // parameter.
                cadenaAPI = cadenaAPI + "?IDPedido=" + IDPedido.ToString();

                var response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    // The deserialized server reply is returned unchanged, IsSuccess included.
                    var responseExpedicionPedidos = JsonConvert.DeserializeObject<ResponseExpedicionPedidoVenta>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));
                    return responseExpedicionPedidos;
                }
                else
                {
                    // A non-2xx status is logged with the URL, which holds the IDPedido that was
                    // asked for.
                    Crashes.TrackError(new Exception("VentasService # GetLineasExpedidasTerminal # " + cadenaAPI + " # " + requestString + " # " + response.StatusCode.ToString() + " # " + response.RequestMessage?.RequestUri));

                    var resultado = new ResponseExpedicionPedidoVenta();

                    resultado.IsSuccess = false;
                    resultado.Message = response.StatusCode.ToString();

                    return resultado;

                }

            }
            catch (Exception ex)
            {
                // Any exception becomes a failure result with its message; nothing is rethrown.
                Crashes.TrackError(ex);
                var resultado = new ResponseExpedicionPedidoVenta();

                resultado.IsSuccess = false;
                resultado.Message = ex.Message;

                return resultado;

            }
        }


        /// <summary>
        /// Deletes one expedition line by its IDRegistro using a GET with the id in the query
        /// string. For iRegistro 7 the URL ends in
        /// SetEliminarLineasExpedicionTerminal?IDRegistro=7. The reply uses the same response type
        /// as the expedition reads.
        /// </summary>
        public async Task<ResponseExpedicionPedidoVenta> SetEliminarLineasExpedicionTerminal(int iRegistro)
        {
            try
            {

                var request = new Request();

                var requestString = JsonConvert.SerializeObject(request);

                var content = new StringContent(requestString, Encoding.UTF8, "application/json");

                var client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");

                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());

                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());

                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());


                Configuracion configuracionApi = new Configuracion();


                // The int is formatted straight into the URL by interpolation; no escaping is
                // needed for digits.
                var cadenaAPI = @$"{configuracionApi.URLServicioAPI()}/API.asmx/{"SetEliminarLineasExpedicionTerminal"}?IDRegistro={iRegistro}";

                var response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {

                    // The server's reply to the delete is deserialized after the same
                    // RemplazaCadenaNullJson step as the reads.
                    var responseExpedicionPedidos = JsonConvert.DeserializeObject<ResponseExpedicionPedidoVenta>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));

                    return responseExpedicionPedidos;


                }
                else
                {
                    // The logged URL holds the IDRegistro, so a failed delete can be traced to its
                    // record.
                    Crashes.TrackError(new Exception("VentasService # SetEliminarLineasExpedicionTerminal # " + cadenaAPI + " # " + requestString + " # " + response.StatusCode.ToString() + " # " + response.RequestMessage?.RequestUri));

                    var resultado = new ResponseExpedicionPedidoVenta(); 

                    resultado.IsSuccess = false;
                    resultado.Message = response.StatusCode.ToString();
                    return resultado;

                }

            }
            catch (Exception ex)
            {
                // A failed delete returns IsSuccess false with the exception message.
                Crashes.TrackError(ex);
                var resultado = new ResponseExpedicionPedidoVenta();

                resultado.IsSuccess = false;
                resultado.Message = ex.Message;
                return resultado;


            }
        }


        /// <summary>
        /// Calls SetMarcarTramitadasLineasExpedicionTerminal with no order or line id. The only
        /// identifying data sent are the company, user and device headers.
        /// </summary>
        public async Task<ResponseExpedicionPedidoVenta> SetTramitarLineasPedidoExpedicion()
        {
            try
            {

                var request = new Request();

                var requestString = JsonConvert.SerializeObject(request);

                var content = new StringContent(requestString, Encoding.UTF8, "application/json");

                var client = new HttpClient() { DefaultRequestHeaders = { { "ApiKey", "YOUR_API_KEY" } } };

                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());

                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());

                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());


                Configuracion configuracionApi = new Configuracion();

                // The endpoint name differs from the method name; this URL has no query string at
                // all.
                var cadenaAPI = @$"{configuracionApi.URLServicioAPI()}/API.asmx/{"SetMarcarTramitadasLineasExpedicionTerminal"}";

                var response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {

                    // The server's JSON reply to the marking call is returned after the usual
                    // RemplazaCadenaNullJson step.
                    var responseExpedicionPedidos = JsonConvert.DeserializeObject<ResponseExpedicionPedidoVenta>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));

                    return responseExpedicionPedidos;

                }
                else
                {
                    // Logged under this method's name, with the endpoint URL and the serialized
                    // Request.
                    Crashes.TrackError(new Exception("VentasService # SetTramitarLineasPedidoExpedicion # " + cadenaAPI + " # " + requestString + " # " + response.StatusCode.ToString() + " # " + response.RequestMessage?.RequestUri));

                    var resultado = new ResponseExpedicionPedidoVenta();

                    resultado.IsSuccess = false;
                    resultado.Message = response.StatusCode.ToString();

                    return resultado;

                }

            }
            catch (Exception ex)
            {
                // Any exception turns into a failure result carrying its message.
                Crashes.TrackError(ex);
                var resultado = new ResponseExpedicionPedidoVenta();

                resultado.IsSuccess = false;
                resultado.Message = ex.Message;

                return resultado;

            }
        }

        /// <summary>
        /// Posts a batch of expedition lines to SetInsertarLineaExpedicionVenta. Only the first
        /// line's IDPedido goes into the query string, so the lines are expected to belong to one
        /// order; lines of other orders still travel in the body. An empty list still posts, with
        /// IDPedido=-1 and an empty LineaExpedicion.
        /// </summary>
        public async Task<ResponseExpedicionPedidoVenta> SetLineaPedidoExpedicion(List<PedidoVentaExpedicion> lineasExpedicionVenta)
        {
            try
            { 

                var request = new RequestExpedicionLineaVenta();
                // The whole list is wrapped as LineaExpedicion and becomes the JSON body below.
                request.LineaExpedicion = lineasExpedicionVenta;

                var requestString = JsonConvert.SerializeObject(request);

                var content = new StringContent(requestString, Encoding.UTF8, "application/json");

                var client = new HttpClient() { DefaultRequestHeaders = { { "ApiKey", "YOUR_API_KEY" } } };

                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());

                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());

                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());


                Configuracion configuracionApi = new Configuracion();

                var cadenaAPI = @$"{configuracionApi.URLServicioAPI()}/API.asmx/{"SetInsertarLineaExpedicionVenta"}";

                // A null list gets this far and throws NullReferenceException on Count, which the
                // catch turns into a failure result.
                if (lineasExpedicionVenta.Count > 0)
                {
                    // Example: lines carrying IDPedido 42 give ?IDPedido=42.
                    cadenaAPI = cadenaAPI + "?IDPedido=" + lineasExpedicionVenta[0].IDPedido.ToString();
                }
                else
                {
                    cadenaAPI = cadenaAPI + "?IDPedido=-1";
                }

                // The only POST in this service; content carries the serialized lines as UTF-8
                // JSON.
                var response = await client.PostAsync(cadenaAPI,content);

                if (response.IsSuccessStatusCode)
                {

                    // The server's reply is deserialized after the RemplazaCadenaNullJson step;
                    // its IsSuccess says whether the server accepted the lines.
                    var respuestaExpedicion = JsonConvert.DeserializeObject<ResponseExpedicionPedidoVenta>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));

                    return respuestaExpedicion;


                }
                else
                {
                    // Here requestString holds every line being sent, so the logged message grows
                    // with the size of the batch.
                    Crashes.TrackError(new Exception("VentasService # SetLineaPedidoExpedicion # " + cadenaAPI + " # " + requestString + " # " + response.StatusCode.ToString() + " # " + response.RequestMessage?.RequestUri));

                    var resultado = new ResponseExpedicionPedidoVenta();

                    resultado.IsSuccess = false;
                    resultado.Message = response.StatusCode.ToString();
                    return resultado;

                }

            }
            catch (Exception ex)
            {
                // Any exception, including a null list, becomes IsSuccess false with the exception
                // message.
                Crashes.TrackError(ex);
                var resultado = new ResponseExpedicionPedidoVenta();

                resultado.IsSuccess = false;
                resultado.Message = ex.Message;
                return resultado;

            }
        }


        /// <summary>
        /// Reads the lines of order iIDPedido for one article through GetPedidoVentaLineaArticulo,
        /// returning the same response type as GetLineasPedido.
        /// </summary>
        public async Task<ResponseLineasPedidoVenta> GetInfoLineaPedidos(string sIDArticulo, int iIDPedido)
        {
            try
            {

                var request = new Request();

                var requestString = JsonConvert.SerializeObject(request);

                var content = new StringContent(requestString, Encoding.UTF8, "application/json");

                var client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");

                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());

                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());

                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());


                Configuracion configuracionApi = new Configuracion();

                // The article id is percent-escaped because it is free text placed in the query;
                // for example "A B/1" becomes A%20B%2F1. A null sIDArticulo makes
                // Uri.EscapeDataString throw ArgumentNullException, which is caught below.
                var cadenaAPI = @$"{configuracionApi.URLServicioAPI()}/API.asmx/{"GetPedidoVentaLineaArticulo"}?IDArticulo={Uri.EscapeDataString(sIDArticulo)}&IDPedido={iIDPedido}";

                var response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {

                    // Deserialized through the same RemplazaCadenaNullJson step as
                    // GetLineasPedido.
                    var lineasPedidos = JsonConvert.DeserializeObject<ResponseLineasPedidoVenta>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));

                    return lineasPedidos;


                }
                else
                {
                    // The logged URL holds both the escaped article id and the order id.
                    Crashes.TrackError(new Exception("VentasService # GetInfoLineaPedidos # " + cadenaAPI + " # " + requestString + " # " + response.StatusCode.ToString() + " # " + response.RequestMessage?.RequestUri));


                    var resultado = new ResponseLineasPedidoVenta();
                    resultado.IsSuccess = false;
                    resultado.Message = response.StatusCode.ToString();
                    return resultado;

                }

            }
            catch (Exception ex)
            {
                // Exceptions, including a null article id, come back as IsSuccess false with
                // ex.Message.
                Crashes.TrackError(ex);

                var resultado = new ResponseLineasPedidoVenta();
                resultado.IsSuccess = false;
                resultado.Message = ex.Message;

                return resultado;


            }
        }

    }

}
