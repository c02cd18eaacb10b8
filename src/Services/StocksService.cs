/*
 * Wraps calls to a remote stock web service. Each public method builds its own HttpClient,
 * attaches headers taken from the current session and device through Utils, targets one operation
 * under URLServicioAPI() + "/API.asmx/", and turns the JSON reply into a typed response object.
 * Lookups and several state changes go out as GET requests with their arguments in the query
 * string, while transfers, adjustments, inventory lines and new locations are POSTed as a JSON
 * body. A non-success status or a thrown exception is reported to App Center Crashes and returned
 * as an object with IsSuccess false, so failures reach callers as data. ComprobarArticulo makes
 * two calls in a fixed order, checking quantities before it inserts.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models;
using Configuracion = TorvaRen.SYDALOR.Helpers.Configuracion;
using TorvaRen.SYDALOR.Models.Stocks;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace TorvaRen.SYDALOR.Services
{
    /// <summary>
    /// Holds no fields, so calls share no state except the session and device data that Utils reads
    /// each time a header is built. Every method follows the same pattern: build the client and
    /// headers, build the URL, send, check the status, parse, and fall back to IsSuccess false on
    /// any failure.
    /// </summary>
    public class StocksService
    {
        /// <summary>
        /// Nothing to initialise. Instances carry no state, so sharing one instance gives the same
        /// results as creating one per call.
        /// </summary>
        public StocksService()
        {
        }

        /// <summary>
        /// Sends sCodMatricula and sIDAlmacen to GetInfoMatriculaInventarioCiego as CodMatricula
        /// and IDAlmacen. A 2xx reply is parsed into ResponseMatriculaInventarioCiego and returned.
        /// Any other status, or any exception, is reported to App Center and returned as a new
        /// ResponseMatriculaInventarioCiego with IsSuccess false.
        /// </summary>
        public async Task<ResponseMatriculaInventarioCiego> GetBusquedaMatriculaInventarioCiego(string sCodMatricula, string sIDAlmacen = "")
        {
            try
            {
                // A default-constructed Request. Its serialized form is kept in request only so
                // that the failure trace below can include it; a GET carries no body.
                Request requestData = new Request();

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                // A new client per call, so the headers added below belong to this request alone
                // and no header state carries over between calls.
                HttpClient client = new HttpClient();
                User auxiliarUser = new User();

                // These headers carry the identity the server receives: key, selected company,
                // session user and password, device identifier and app version. Each Utils value
                // is turned into text with ToString, so a null from Utils throws
                // NullReferenceException here and ends in the catch block.
                client.DefaultRequestHeaders.Add("ApiKey", "YOUR-API-KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                // Query values are joined by plain concatenation in the order CodMatricula,
                // IDAlmacen. For example, code M1 and warehouse 3 give
                // <base>/API.asmx/GetInfoMatriculaInventarioCiego?CodMatricula=M1&IDAlmacen=3.
                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "GetInfoMatriculaInventarioCiego" +
                     "?CodMatricula=" + sCodMatricula + "&IDAlmacen=" + sIDAlmacen;

                // GetAsync throws only for transport problems such as no connection or a timeout.
                // HTTP error statuses come back as a normal response and are handled by the status
                // check below.
                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                // IsSuccessStatusCode is true only for statuses 200 to 299. Any other code takes
                // the else branch.
                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();
                    // The raw body is passed through Utils.RemplazaCadenaNullJson before parsing.
                    // Every method in this class that parses a reply runs this same step first.
                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    // Newtonsoft fills properties by matching names. Properties the reply lacks
                    // keep their defaults. A body that is not valid JSON throws a Json exception,
                    // which the catch turns into a failed response.
                    ResponseMatriculaInventarioCiego registros = JsonConvert.DeserializeObject<ResponseMatriculaInventarioCiego>(sResult);

                    return registros;
                }
                else
                {
                    // The trace joins the method tag, URL, serialized request, status and the URI
                    // actually sent, separated by " # ", so a failing call can be matched to its
                    // inputs in App Center.
                    Crashes.TrackError(new System.Exception("StocksService # GetBusquedaMatriculaInventarioCiego # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    // Message gets the enum name of the status: 404 becomes "NotFound" and 500
                    // becomes "InternalServerError". Callers check IsSuccess instead of catching
                    // exceptions.
                    return new ResponseMatriculaInventarioCiego
                    { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                // Catches everything thrown above, from the header lookups to deserialization, so
                // callers get no exception from this method. Message then holds the exception
                // text.
                Crashes.TrackError(ex);
                return new ResponseMatriculaInventarioCiego
                { IsSuccess = false, Message = ex.Message };
            }

        }
        /// <summary>
        /// Looks up sCodArticulo through GetInfoArticulo. bVerStock is sent as VerStock=1 or
        /// VerStock=0, so ("A7", true, "2") queries CodArticulo=A7&amp;VerStock=1&amp;IDAlmacen=2.
        /// The reply is parsed as ResponseArticulo.
        /// </summary>
        public async Task<ResponseArticulo> GetInfoArticulo(string sCodArticulo, bool bVerStock, string sIDAlmacen = "")
        {
            try
            {
                Request requestData = new Request();

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient();
                User auxiliarUser = new User();


                // Same header set and order as the other methods. Any exception from a Utils
                // lookup here is caught and returned as a failed ResponseArticulo.
                client.DefaultRequestHeaders.Add("ApiKey", "YOUR-API-KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                // The flag is mapped explicitly to "1" or "0" rather than to bool.ToString, which
                // would give "True" or "False".
                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "GetInfoArticulo" +
                     "?CodArticulo=" + sCodArticulo + "&VerStock=" + (bVerStock ? "1" : "0") + "&IDAlmacen=" + sIDAlmacen;

                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();
                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    // ResponseArticulo is also the result type of GetInfoStockUbicacion,
                    // GetInfoStockMatricula and GetInfoMatricula, so one model serves lookups by
                    // article, by location and by sCodMatricula.
                    ResponseArticulo registros = JsonConvert.DeserializeObject<ResponseArticulo>(sResult);

                    return registros;
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # GetInfoArticulo # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    // Built here instead of taken from the reply, because a non-2xx body is not
                    // parsed at all.
                    return new ResponseArticulo { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                return new ResponseArticulo
                { IsSuccess = false, Message = ex.Message };
            }

        }
        /// <summary>
        /// Sends only sCodUbicacion, as CodUbicacion, to GetInfoStockUbicacion and reads the reply
        /// into the same ResponseArticulo type that GetInfoArticulo uses.
        /// </summary>
        public async Task<ResponseArticulo> GetInfoStockUbicacion(string sCodUbicacion)
        {
            try
            {
                Request requestData = new Request();

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR-API-KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                // Example: location U-12 gives
                // <base>/API.asmx/GetInfoStockUbicacion?CodUbicacion=U-12.
                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "GetInfoStockUbicacion" +
                     "?CodUbicacion=" + sCodUbicacion;

                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();
                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    // The parsed reply is returned as is. Its own IsSuccess and Message come from
                    // the server, not from the HTTP status.
                    ResponseArticulo registros = JsonConvert.DeserializeObject<ResponseArticulo>(sResult);

                    return registros;
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # GetInfoStockUbicacion # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new ResponseArticulo { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseArticulo { IsSuccess = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Queries GetAlmacenes, sending sCodAlmacen as IDAlmacen. ConCompras only adds a second
        /// filter. The reply is parsed into ResponseAlmacen, the same type GetUbicacionesAlmacen
        /// returns.
        /// </summary>
        public async Task<ResponseAlmacen> GetAlmacenes(string sCodAlmacen, bool ConCompras = false)
        {
            try
            {
                Request requestData = new Request();

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR-API-KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "GetAlmacenes" +
                     "?IDAlmacen=" + sCodAlmacen;

                // When ConCompras is false, ComprasPendientes is left out of the query entirely
                // instead of being sent as 0. When true, the URL becomes
                // ...GetAlmacenes?IDAlmacen=5&ComprasPendientes=1.
                if (ConCompras)
                {
                    cadenaAPI += "&ComprasPendientes=1";
                }


                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();
                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    // A 2xx reply is trusted as it stands; whether the operation succeeded at the
                    // server is left to the IsSuccess value inside the body.
                    ResponseAlmacen registros = JsonConvert.DeserializeObject<ResponseAlmacen>(sResult);

                    return registros;
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # GetAlmacenes # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new ResponseAlmacen { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseAlmacen { IsSuccess = false, Message = ex.Message };
            }
        }
        /// <summary>
        /// Queries GetUbicacionesAlmacen with three filters added in a fixed order: IDAlmacen,
        /// IDArticulo, Lote. For example, ("1", "A7", "L2") gives
        /// ...GetUbicacionesAlmacen?IDAlmacen=1&amp;IDArticulo=A7&amp;Lote=L2.
        /// </summary>
        public async Task<ResponseAlmacen> GetUbicacionesAlmacen(string sCodAlmacen, string sCodArticulo, string sLote)
        {
            try
            {
                Request requestData = new Request();

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR-API-KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                string sRuta = new Configuracion().URLServicioAPI() + "/API.asmx/" + "GetUbicacionesAlmacen" +
                    "?IDAlmacen=" + sCodAlmacen;

                // The route is extended in two further steps. Each value is appended exactly as
                // passed, so the caller supplies query-ready text.
                sRuta = sRuta + "&IDArticulo=" + sCodArticulo;
                sRuta = sRuta + "&Lote=" + sLote;

                HttpResponseMessage response = await client.GetAsync(sRuta);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();
                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    ResponseAlmacen registros = JsonConvert.DeserializeObject<ResponseAlmacen>(sResult);

                    return registros;
                }
                else
                {
                    // This trace names the operation instead of the full URL. The URI that was
                    // sent still appears at its end through RequestUri.
                    Crashes.TrackError(new System.Exception("StocksService # GetUbicacionesAlmacen # " + "GetUbicacionesAlmacen" + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new ResponseAlmacen { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseAlmacen { IsSuccess = false, Message = ex.Message };
            }
        }
        /// <summary>
        /// Asks GetExisteNSerieAlmacen about sNSerie for sCodArticulo in sCodAlmacen, sent as
        /// IDArticulo, IDAlmacen and NSerie in that order. The reply is parsed as the plain
        /// Response type.
        /// </summary>
        public async Task<Response> GetExisteNSerieAlmacen(string sCodArticulo, string sCodAlmacen, string sNSerie)
        {
            try
            {
                Request requestData = new Request();

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR-API-KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                string sRuta = new Configuracion().URLServicioAPI() + "/API.asmx/" + "GetExisteNSerieAlmacen" +
                    "?IDArticulo=" + sCodArticulo;

                // Example: ("A7", "1", "S99") gives
                // ...GetExisteNSerieAlmacen?IDArticulo=A7&IDAlmacen=1&NSerie=S99.
                sRuta = sRuta + "&IDAlmacen=" + sCodAlmacen;
                sRuta = sRuta + "&NSerie=" + sNSerie;

                HttpResponseMessage response = await client.GetAsync(sRuta);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();
                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    // The server's answer is read from the returned IsSuccess and Message; this
                    // method does not inspect either value.
                    Response registros = JsonConvert.DeserializeObject<Response>(sResult);

                    return registros;
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # GetInfoArticulo # " + "GetExisteNSerieAlmacen" + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new Response { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);

                return new Response { IsSuccess = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Posts the whole TransferenciaAlmacen list in one request, wrapped in
        /// RequestTransferenciaAlmacen as its Transferencia property. esPorMatricula picks the
        /// target operation. Unlike the lookups, the serialized request here is the body that is
        /// actually sent.
        /// </summary>
        public async Task<ResponseTransferencia> SetTransferenciaAlmacenes(System.Collections.Generic.List<TransferenciaAlmacen> transferencia, bool esPorMatricula)
        {
            try
            {
                // The list is not copied or checked here. An empty list is serialized and sent as
                // is, and the server's reply decides the outcome.
                RequestTransferenciaAlmacen requestData = new RequestTransferenciaAlmacen { Transferencia = transferencia };

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                // The object initializer adds ApiKey through the header collection's Add. The
                // effect is the same as the explicit Add calls used by the GET methods; the rest
                // of the headers follow below.
                HttpClient client = new HttpClient() { DefaultRequestHeaders = { { "ApiKey", "YOUR-API-KEY" } } };

                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                // The base ends with a slash so that exactly one operation name can be appended.
                // Neither operation takes query parameters.
                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/";

                // true sends to SetRealizarTransferenciaMatricula and false sends to
                // SetRealizarTransferencia. Both replies are read as ResponseTransferencia.
                if (esPorMatricula)
                {
                    cadenaAPI += "SetRealizarTransferenciaMatricula";

                }
                else
                {
                    cadenaAPI += "SetRealizarTransferencia";
                }


                // PostAsync sends the StringContent built above with Content-Type
                // application/json; charset=utf-8.
                HttpResponseMessage response = await client.PostAsync(cadenaAPI, content);

                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    result = Utils.RemplazaCadenaNullJson(result);

                    // The reply is parsed only after a 2xx status. A server-side rejection inside
                    // a 2xx reply is passed on through the body's own IsSuccess.
                    ResponseTransferencia registros = JsonConvert.DeserializeObject<ResponseTransferencia>(result);

                    return registros;
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # SetTransferenciaAlmacenes # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new ResponseTransferencia { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseTransferencia { IsSuccess = false, Message = ex.Message };
            }
        }
        /// <summary>
        /// Posts the Ajuste list wrapped in RequestAjusteAlmacen as its Ajuste property.
        /// esPorMatricula selects SetRealizarAjusteMatricula; otherwise the target is
        /// SetRealizarAjuste.
        /// </summary>
        public async Task<ResponseAjuste> SetRealizarAjuste(System.Collections.Generic.List<Ajuste> ajuste, bool esPorMatricula)
        {
            try
            {
                // The whole list goes in one request, so the server receives every Ajuste entry in
                // a single call.
                RequestAjusteAlmacen requestData = new RequestAjusteAlmacen { Ajuste = ajuste };

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient() { DefaultRequestHeaders = { { "ApiKey", "YOUR-API-KEY" } } };

                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/";

                // The same boolean switch as SetTransferenciaAlmacenes, with its own pair of
                // operation names.
                if (esPorMatricula)
                {
                    cadenaAPI += "SetRealizarAjusteMatricula";

                }
                else
                {
                    cadenaAPI += "SetRealizarAjuste";
                }


                HttpResponseMessage response = await client.PostAsync(cadenaAPI, content);

                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    result = Utils.RemplazaCadenaNullJson(result);

                    // The reply type is ResponseAjuste for both targets, so callers handle either
                    // branch the same way.
                    ResponseAjuste registros = JsonConvert.DeserializeObject<ResponseAjuste>(result);

                    return registros;
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # SetRealizarAjuste # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new ResponseAjuste { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseAjuste { IsSuccess = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Posts inventory lines wrapped in RequestInventario as its LineaInventario property. The
        /// reescribir flag only changes which operation receives them. The reply is parsed into
        /// ResponseInventario, the same type GetLineasInventarioPendientes returns.
        /// </summary>
        public async Task<ResponseInventario> SetLineaInventario(System.Collections.Generic.List<Inventario> inventario, bool reescribir = false)
        {
            try
            {
                RequestInventario requestData = new RequestInventario { LineaInventario = inventario };

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient() { DefaultRequestHeaders = { { "ApiKey", "YOUR-API-KEY" } } };

                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                // The default target is SetInsertarLineaInventario. With reescribir true it is
                // replaced by UpdateInsertarLineaInventario before the URL is built.
                string ruta = "SetInsertarLineaInventario";

                if (reescribir)
                {
                    ruta = "UpdateInsertarLineaInventario";
                }

                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + ruta;


                // The lines are sent as the JSON body, so their number has no effect on the URL.
                HttpResponseMessage response = await client.PostAsync(cadenaAPI, content);

                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    result = Utils.RemplazaCadenaNullJson(result);

                    ResponseInventario registros = JsonConvert.DeserializeObject<ResponseInventario>(result);

                    return registros;
                }
                else
                {
                    // The trace uses a fixed operation name. The URI actually posted to is still
                    // recorded through RequestUri at the end.
                    Crashes.TrackError(new System.Exception("StocksService # SetLineaInventario # " + "SetInsertarLineaInventario" + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new ResponseInventario { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseInventario { IsSuccess = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Loads the lines that GetLineasInventario returns for sCodAlmacen, sent as IDAlmacen. The
        /// method name and the operation name differ, so search for the operation name when tracing
        /// server calls.
        /// </summary>
        public async Task<ResponseInventario> GetLineasInventarioPendientes(string sCodAlmacen)
        {
            try
            {
                Request requestData = new Request();

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient() { DefaultRequestHeaders = { { "ApiKey", "YOUR-API-KEY" } } };

                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());



                // Example: warehouse 4 gives <base>/API.asmx/GetLineasInventario?IDAlmacen=4.
                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "GetLineasInventario" + "?IDAlmacen=" + sCodAlmacen;


                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();
                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    // Parsed into ResponseInventario, the same shape returned after
                    // SetLineaInventario posts lines.
                    ResponseInventario registros = JsonConvert.DeserializeObject<ResponseInventario>(sResult);

                    return registros;
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # GetLineasInventarioPendientes # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new ResponseInventario { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseInventario { IsSuccess = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Removes one inventory line by id through a GET to SetEliminarLineaInventario. The int is
        /// turned into text by concatenation, so 42 sends id=42.
        /// </summary>
        public async Task<Response> SetEliminarRegistroInventario(int iIDRegistro)
        {
            try
            {
                // No Request object is serialized in this method, so the failure trace below
                // carries only the tag, operation, status and URI.
                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR-API-KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "SetEliminarLineaInventario" + "?id=" + iIDRegistro;

                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();
                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    // The server's reply decides success here. A 2xx status alone does not mean
                    // the line was removed unless the body's IsSuccess says so.
                    Response registros = JsonConvert.DeserializeObject<Response>(sResult);

                    return registros;
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # SetEliminarRegistroInventario # " + "SetEliminarLineaInventario" + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new Response { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new Response { IsSuccess = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Sends sCodMatricula and codigoBloqueo to SetBloqueoMatricula as CodMatricula and
        /// CodBloqueo. The change is requested through a GET, and the plain Response is returned.
        /// </summary>
        public async Task<Response> SetBloquearMatricula(string sCodMatricula, string codigoBloqueo)
        {
            try
            {
                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR-API-KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "SetBloqueoMatricula" +
                    "?CodMatricula=" + sCodMatricula;

                // Appended after CodMatricula. For example, ("M1", "B2") gives
                // ...SetBloqueoMatricula?CodMatricula=M1&CodBloqueo=B2.
                cadenaAPI += "&CodBloqueo=" + codigoBloqueo;

                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();
                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    // IsSuccess and Message come from the server's body, not from the HTTP status.
                    Response registros = JsonConvert.DeserializeObject<Response>(sResult);

                    return registros;
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # SetBloquearMatricula # " + cadenaAPI + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new Response { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new Response { IsSuccess = false, Message = ex.Message };
            }
        }
        /// <summary>
        /// Sends sCodMatricula, sCodAlmacen and sCodUbicacion to SetDesBloqueoMatricula as
        /// CodMatricula, CodAlmacen and CodUbicacion, in that order. The change is requested
        /// through a GET.
        /// </summary>
        public async Task<Response> SetDesbloquearMatricula(string sCodMatricula, string sCodAlmacen, string sCodUbicacion)
        {
            try
            {
                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR-API-KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                // Unlike the other warehouse queries in this class, the warehouse is sent as
                // CodAlmacen here, not IDAlmacen.
                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "SetDesBloqueoMatricula" +
                    "?CodMatricula=" + sCodMatricula + "&CodAlmacen=" + sCodAlmacen + "&CodUbicacion=" + sCodUbicacion;

                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();
                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    // The parsed Response is returned unchanged for the caller to check.
                    Response registros = JsonConvert.DeserializeObject<Response>(sResult);

                    return registros;
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # SetDesBloquearMatricula # " + cadenaAPI + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new Response { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new Response { IsSuccess = false, Message = ex.Message };
            }
        }
        /// <summary>
        /// Queries GetInfoStockMatricula with CodMatricula and IDAlmacen and reads the reply into
        /// ResponseArticulo, the same type used for article and location lookups.
        /// </summary>
        public async Task<ResponseArticulo> GetInfoStockMatricula(string sCodMatricula, string sIDAlmacen = "")
        {
            try
            {
                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR-API-KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                // Example: ("M1", "3") gives ...GetInfoStockMatricula?CodMatricula=M1&IDAlmacen=3.
                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "GetInfoStockMatricula" +
                    "?CodMatricula=" + sCodMatricula + "&IDAlmacen=" + sIDAlmacen;

                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();

                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    // Parsed only after the status check, so a ResponseArticulo from this path
                    // reflects the server's own IsSuccess.
                    ResponseArticulo registros = JsonConvert.DeserializeObject<ResponseArticulo>(sResult);

                    return registros;
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # SetDesBloquearMatricula # " + "GetInfoStockMatricula" + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new ResponseArticulo { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseArticulo { IsSuccess = false, Message = ex.Message };
            }
        }
        /// <summary>
        /// Builds the same operation, query and result type as GetInfoStockMatricula, so for equal
        /// arguments both methods send an identical request.
        /// </summary>
        public async Task<ResponseArticulo> GetInfoMatricula(string sCodMatricula, string sIDAlmacen = "")
        {
            try
            {
                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR-API-KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                // The operation is GetInfoStockMatricula, even though the method is named
                // GetInfoMatricula.
                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "GetInfoStockMatricula" +
                    "?CodMatricula=" + sCodMatricula + "&IDAlmacen=" + sIDAlmacen;

                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();

                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    ResponseArticulo registros = JsonConvert.DeserializeObject<ResponseArticulo>(sResult);

                    return registros;
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # SetDesBloquearMatricula # " + "GetInfoStockMatricula" + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new ResponseArticulo { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseArticulo { IsSuccess = false, Message = ex.Message };
            }

        }
        /// <summary>
        /// Queries GetMatriculaPicking with CodMatricula and parses the reply into
        /// ResponseMatriculaPicking. The method name and the operation name differ.
        /// </summary>
        public async Task<ResponseMatriculaPicking> GetInfoMatriculaPicking(string sCodMatricula)
        {
            try
            {
                Request requestData = new Request();

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR-API-KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                // Example: code M1 gives <base>/API.asmx/GetMatriculaPicking?CodMatricula=M1.
                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "GetMatriculaPicking" +
                     "?CodMatricula=" + sCodMatricula;

                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();
                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    // Returned as parsed; a 2xx reply is not checked further here.
                    ResponseMatriculaPicking registros = JsonConvert.DeserializeObject<ResponseMatriculaPicking>(sResult);

                    return registros;
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # GetInfoMatriculaPicking # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new ResponseMatriculaPicking
                    { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseMatriculaPicking
                { IsSuccess = false, Message = ex.Message };
            }

        }
        /// <summary>
        /// Posts the Ubicacion list wrapped in RequestUbicacion as its Ubicacion property to
        /// SetCrearUbicacionAlmacen, and returns the plain Response parsed from the reply.
        /// </summary>
        public async Task<Response> SetCrearUbicacionAlmacen(System.Collections.Generic.List<Ubicacion> ubicacion)
        {
            try
            {
                RequestUbicacion requestData = new RequestUbicacion { Ubicacion = ubicacion };

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient() { DefaultRequestHeaders = { { "ApiKey", "YOUR-API-KEY" } } };

                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                // The operation takes no query parameters. Everything it needs travels in the JSON
                // body built above.
                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "SetCrearUbicacionAlmacen";


                HttpResponseMessage response = await client.PostAsync(cadenaAPI, content);

                if (response.IsSuccessStatusCode)
                {
                    string result = await response.Content.ReadAsStringAsync();
                    result = Utils.RemplazaCadenaNullJson(result);

                    // The reply decides success through its own IsSuccess.
                    Response registros = JsonConvert.DeserializeObject<Response>(result);

                    return registros;
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # SetCrearUbicacionAlmacen # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new Response { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new Response { IsSuccess = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Fetches the list from GetRazonesBloqueoMatricula. The call takes no arguments, so it
        /// depends only on the session headers.
        /// </summary>
        public async Task<ResponseRazonesBloqueoMatricula> GetRazonesBloqueoMatricula()
        {
            try
            {
                Request requestData = new Request();

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient() { DefaultRequestHeaders = { { "ApiKey", "YOUR-API-KEY" } } };

                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                // No query string is added, so the URL is the base, "/API.asmx/" and the operation
                // name.
                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "GetRazonesBloqueoMatricula";

                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();
                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    // Parsed into ResponseRazonesBloqueoMatricula and returned without further
                    // checks.
                    ResponseRazonesBloqueoMatricula registros = JsonConvert.DeserializeObject<ResponseRazonesBloqueoMatricula>(sResult);

                    return registros;
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # GetRazonesBloqueoMatricula # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new ResponseRazonesBloqueoMatricula
                    { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseRazonesBloqueoMatricula
                { IsSuccess = false, Message = ex.Message };
            }

        }





        /// <summary>
        /// Fetches from GetSolicitudesTransferencias, plural, with no arguments, and parses the
        /// reply into ResponseSolicitudesTransferencia.
        /// </summary>
        public async Task<ResponseSolicitudesTransferencia> GetSolicitudesTransferencia()
        {
            try
            {
                Request requestData = new Request();

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient() { DefaultRequestHeaders = { { "ApiKey", "YOUR-API-KEY" } } };

                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                // The operation name ends in "s" while the method name does not.
                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "GetSolicitudesTransferencias";

                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();
                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    // Returned as parsed; the server's own IsSuccess tells callers whether any
                    // Solicitud data came back.
                    ResponseSolicitudesTransferencia registros = JsonConvert.DeserializeObject<ResponseSolicitudesTransferencia>(sResult);

                    return registros;
                }
                else
                {
                    // The trace is the same as in the other GET methods, only split across two
                    // lines.
                    Crashes.TrackError(new System.Exception("StocksService # GetSolicitudesTransferencia # "
                        + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new ResponseSolicitudesTransferencia
                    { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseSolicitudesTransferencia
                { IsSuccess = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Makes two calls for one line of a Solicitud. First, GetComprobarLineaSolicitud returns
        /// the requested and processed amounts as "requested;processed" in Message. Only if the
        /// requested amount is positive and can absorb cantidad is the line recorded through
        /// InsertComprobarLineaSolicitud. On success the result of the first call is returned.
        /// Every failure returns a ResponseSolicitudesTransferencia, which compiles only because
        /// that type derives from Response.
        /// </summary>
        public async Task<Response> ComprobarArticulo(object _solicitud, string articulo, string desarticulo, string cantidad)
        {
            try
            {
                // The caller must pass a Solicitud. Any other type throws InvalidCastException,
                // which the catch returns as a failed response. A null passes the cast but then
                // fails with NullReferenceException on the first member access.
                Solicitud solicitud = (Solicitud)_solicitud;

                Request requestData = new Request();

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR-API-KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                // In the query below only DesArticulo goes through Uri.EscapeDataString, so spaces
                // or "&" in the description survive. Articulo, Cantidad and the Solicitud fields
                // are inserted as given.
                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "GetComprobarLineaSolicitud";

                cadenaAPI = cadenaAPI + "?NSolicitud=" + solicitud.NSolicitud + "&IdSolicitud=" + solicitud.IdSolicitud + "&Articulo=" +
                    articulo + "&DesArticulo=" + Uri.EscapeDataString(desarticulo) + "&Cantidad=" + cantidad;

                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();
                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    Response registros = JsonConvert.DeserializeObject<Response>(sResult);

                    // This is the server's IsSuccess for the check call, not the HTTP status,
                    // which was already tested above.
                    if (registros.IsSuccess)
                    {
                        // Message such as "10;4" splits into ["10", "4"]. Extra parts are ignored.
                        // A Message without ";" throws IndexOutOfRangeException on partes[1], and
                        // a null Message throws NullReferenceException; both end in the catch.
                        string[] partes = registros.Message.Split(';');
                        double cantidad_solicitada = -1;
                        double cantidad_procesada = 0;
                        double cantidad_a_procesar = 0;

                        // TryParse always assigns its out argument, and sets 0 on failure, so the
                        // -1 start value never survives. An unparsable first part becomes 0 and
                        // ends in the "No se han encontrado registros" branch. Parsing uses the
                        // current culture, so the decimal separator expected in "10.5" or "10,5"
                        // depends on the device.
                        double.TryParse(partes[0], out cantidad_solicitada);
                        double.TryParse(partes[1], out cantidad_procesada);
                        double.TryParse(cantidad, out cantidad_a_procesar);

                        // With requested 10 and processed 4, cantidad "5" gives 4 + 5 = 9 ≤ 10, so
                        // the line is inserted. Cantidad "7" gives 11 > 10 and takes the next
                        // branch.
                        if (cantidad_solicitada > 0 && cantidad_solicitada >= cantidad_procesada + cantidad_a_procesar)
                        {
                            // Same query as the check call, sent to the insert operation, so the
                            // server records exactly the values that were just checked.
                            cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "InsertComprobarLineaSolicitud";
                            cadenaAPI = cadenaAPI + "?NSolicitud=" + solicitud.NSolicitud + "&IdSolicitud=" + solicitud.IdSolicitud + "&Articulo=" +
                                articulo + "&DesArticulo=" + Uri.EscapeDataString(desarticulo) + "&Cantidad=" + cantidad;

                            // Reuses the client created above, so the insert carries the same
                            // headers as the check.
                            response = await client.GetAsync(cadenaAPI);

                            if (response.IsSuccessStatusCode)
                            {
                                // Returns the reply of the check call, with the
                                // "requested;processed" Message as received. The body of the
                                // insert reply is not read.
                                return registros;


                            }
                            else
                            {
                                Crashes.TrackError(new System.Exception("StocksService # ComprobarArticulo # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                                // A failed insert reports its HTTP status name in Message, as the
                                // other failure paths in this class do.
                                return new ResponseSolicitudesTransferencia
                                { IsSuccess = false, Message = response.StatusCode.ToString() };

                            }
                        }
                        else if (cantidad_solicitada > 0 && cantidad_solicitada < cantidad_procesada + cantidad_a_procesar)
                        {
                            // The status in this trace is the successful status of the check call,
                            // since no second request was made.
                            Crashes.TrackError(new System.Exception("StocksService # ComprobarArticulo # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                            // With requested 10 and processed 4, the text says 6 elements remain.
                            // The remaining count is requested minus processed and ignores the
                            // amount that was refused.
                            return new ResponseSolicitudesTransferencia
                            { IsSuccess = false, Message = "Has intentado procesar mas elementos de los requeridos, quedan " + (cantidad_solicitada - cantidad_procesada).ToString() + " elementos por procesar." };
                        }

                        else
                        {
                            // Reached when the requested amount parses to 0 or less.
                            Crashes.TrackError(new System.Exception("StocksService # ComprobarArticulo # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                            return new ResponseSolicitudesTransferencia
                            { IsSuccess = false, Message = "No se han encontrado registros" };
                        }
                    }
                    else
                    {
                        // The server rejected the check inside a 2xx reply. Message is replaced
                        // with the HTTP status name, such as "OK", and the server's own text is
                        // not passed on.
                        Crashes.TrackError(new System.Exception("StocksService # ComprobarArticulo # "
                            + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                        return new ResponseSolicitudesTransferencia
                        { IsSuccess = false, Message = response.StatusCode.ToString() };
                    }
                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # ComprobarArticulo # "
                        + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new ResponseSolicitudesTransferencia
                    { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseSolicitudesTransferencia
                { IsSuccess = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Deletes one stored line through DeleteLineaSolicitud, identified by IDRegistro and
        /// IDSolicitud. The reply body is never read, so the HTTP status alone decides the result.
        /// </summary>
        public async Task<Response> EliminarArticulo(SolicitudTransferenciaAlmacenada solicitud)
        {
            try
            {
                Request requestData = new Request();

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR-API-KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "DeleteLineaSolicitud";

                // IDRegistro goes through ToString and IDSolicitud through plain concatenation.
                // Both are inserted without escaping.
                cadenaAPI = cadenaAPI + "?IDRegistro=" + solicitud.IDRegistro.ToString() +
                    "&IdSolicitud=" + solicitud.IDSolicitud;

                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    // Success is built locally with Message set to the status name, for example
                    // "OK" for 200.
                    return new Response { IsSuccess = true, Message = response.StatusCode.ToString() };

                }
                else
                {
                    Crashes.TrackError(new System.Exception("StocksService # EliminarArticulo # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new Response { IsSuccess = false, Message = response.StatusCode.ToString() };
                }

            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                // The exception path returns a ResponseSolicitudesTransferencia, which fits
                // Task<Response> because that type derives from Response.
                return new ResponseSolicitudesTransferencia
                { IsSuccess = false, Message = ex.Message };
            }
        }

        /// <summary>
        /// Loads from GetLineaInsertadasSolicitud the lines already inserted for a Solicitud, the
        /// ones ComprobarArticulo records. It returns them only when both the HTTP status and the
        /// server's IsSuccess report success.
        /// </summary>
        public async Task<ResponseSolicitudesTransferenciaAlmacenada> DescargarSolicitudesTransferencia(object _solicitud)
        {
            try
            {
                // Same cast rule as ComprobarArticulo: a non-Solicitud argument throws and is
                // returned as a failed response.
                Solicitud solicitud = (Solicitud)_solicitud;

                Request requestData = new Request();

                string request = JsonConvert.SerializeObject(requestData);
                StringContent content = new StringContent(request, Encoding.UTF8, "application/json");

                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR-API-KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                string cadenaAPI = new Configuracion().URLServicioAPI() + "/API.asmx/" + "GetLineaInsertadasSolicitud";

                // Example: NSolicitud 15 and IdSolicitud 7 give
                // ...GetLineaInsertadasSolicitud?NSolicitud=15&IdSolicitud=7.
                cadenaAPI = cadenaAPI + "?NSolicitud=" + solicitud.NSolicitud + "&IdSolicitud=" + solicitud.IdSolicitud;


                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    string sResult = await response.Content.ReadAsStringAsync();
                    sResult = Utils.RemplazaCadenaNullJson(sResult);

                    // A null result here, for example from a "null" body, makes the IsSuccess
                    // check below throw NullReferenceException, which ends in the catch.
                    ResponseSolicitudesTransferenciaAlmacenada registros = JsonConvert.DeserializeObject<ResponseSolicitudesTransferenciaAlmacenada>(sResult);

                    // Only a reply that the server itself marks successful is returned with its
                    // lines.
                    if (registros.IsSuccess)
                    {
                        return registros;
                    }
                    else
                    {
                        // Here the HTTP status succeeded, so Message becomes its name, such as
                        // "OK", and the server's own Message is not kept. The trace tag reads
                        // ComprobarArticulo, so search for that text when looking for this
                        // method's failures.
                        Crashes.TrackError(new System.Exception("StocksService # ComprobarArticulo # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                        return new ResponseSolicitudesTransferenciaAlmacenada
                        { IsSuccess = false, Message = response.StatusCode.ToString() };
                    }
                }
                else
                {
                    // The non-2xx path, with the same reporting and the same trace tag as the
                    // branch above.
                    Crashes.TrackError(new System.Exception("StocksService # ComprobarArticulo # " + cadenaAPI + " # " + request + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    return new ResponseSolicitudesTransferenciaAlmacenada
                    { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                // Network, cast, header and parsing failures all end here as IsSuccess false with
                // the exception text in Message.
                Crashes.TrackError(ex);
                return new ResponseSolicitudesTransferenciaAlmacenada
                { IsSuccess = false, Message = ex.Message };
            }
        }
    }
}
