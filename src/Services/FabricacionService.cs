/*
 * Wraps the server endpoints for manufacturing orders: querying orders by a pair of start dates,
 * querying orders for GetOrdenesFabricacionDevolucion, reading material lines, and posting
 * material transfers. Every method builds a new HttpClient with the same identity headers. It
 * appends the endpoint name and query string to the configured base URL, then deserializes a
 * successful body into a response model. A non-success status or an exception inside the try block
 * is reported to App Center Crashes and returned as a response with IsSuccess false. Callers
 * therefore check IsSuccess instead of catching. No state is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using TorvaRen.SYDALOR.Helpers;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

namespace TorvaRen.SYDALOR.Services
{
    /// <summary>
    /// Holds no fields; each call reads session values through Utils and the base URL through a new
    /// Configuracion at call time.
    /// </summary>
    public class FabricacionService
    {
        /// <summary>
        /// Queries GetOrdenesFabricacion with the two dates as FechaInicioDesde and
        /// FechaInicioHasta. Both dates are required even though they are nullable: a null one
        /// throws on .Value, and the caller gets back a failed response carrying that exception
        /// message.
        /// </summary>
        public async Task<ResponseOrdenFabricacion> GetOrdenesFabricacion(int IDOrden, DateTime? fInicioDesde, DateTime? fInicioHasta)
        {
            try
            {
                // The empty Request is serialized here so its JSON can appear in the error report
                // below; the GET itself sends no body.
                Request objRequest = new Request { };

                var request = JsonConvert.SerializeObject(objRequest);

                var content = new StringContent(request, Encoding.UTF8, "application/json");

                // Header values are read from the session when the call is made, so a change of
                // company or user applies to the next call. If a Utils call returns null, ToString
                // throws and the catch returns a failed response.
                var httpClient = new System.Net.Http.HttpClient { DefaultRequestHeaders = { { "ApiKey", "YOUR_API_KEY" } } };
                httpClient.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                httpClient.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                httpClient.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                httpClient.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                httpClient.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                string cadenaAPI = new Configuracion().URLServicioAPI() + "/" + "API.asmx/" + "GetOrdenesFabricacion";

                // Dates go out as yyyy-MM-dd with no time part, so any time of day in the
                // arguments is dropped.
                cadenaAPI = cadenaAPI + "?FechaInicioDesde=" + fInicioDesde.Value.ToString("yyyy-MM-dd");
                cadenaAPI = cadenaAPI + "&FechaInicioHasta=" + fInicioHasta.Value.ToString("yyyy-MM-dd");
                // An IDOrden of zero or less leaves the order filter out. For example, 0 sends
                // only the two date parameters, while 57 adds &IDOrden=57.
                if (IDOrden > 0)
                {
                    cadenaAPI = cadenaAPI + "&IDOrden=" + IDOrden.ToString();
                }



                var response = await httpClient.GetAsync(cadenaAPI);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    // The body passes through Utils.RemplazaCadenaNullJson before Json.NET maps it
                    // onto the response model.
                    return JsonConvert.DeserializeObject<ResponseOrdenFabricacion>(Utils.RemplazaCadenaNullJson(result));
                }

                // The report joins class, method, URL, serialized request, status name and the
                // request URI with " # ".
                Crashes.TrackError(new Exception("FabricacionService # GetOrdenesFabricacion # " + cadenaAPI + " # " + request + " # " + response.StatusCode.ToString() + " # " + response.RequestMessage?.RequestUri));
                // Message holds the HttpStatusCode name; for example, a 404 yields "NotFound".
                return new ResponseOrdenFabricacion
                {
                    IsSuccess = false,
                    Message = response.StatusCode.ToString()
                };


            }
            catch (Exception ex)
            {
                // Network errors, a null date, a null header value and JSON parse errors all end
                // here, and the exception text becomes Message.
                Crashes.TrackError(ex);
                return new ResponseOrdenFabricacion
                {
                    IsSuccess = false,
                    Message = ex.Message
                };

            }

        }

        /// <summary>
        /// Queries GetOrdenesFabricacionDevolucion. This endpoint takes no date range, so IDOrden
        /// is its only filter.
        /// </summary>
        public async Task<ResponseOrdenFabricacion> GetOrdenesFabricacionDevolucion(int IDOrden)
        {
            try
            {
                Request objRequest = new Request { };

                var request = JsonConvert.SerializeObject(objRequest);

                var content = new StringContent(request, Encoding.UTF8, "application/json");

                var httpClient = new System.Net.Http.HttpClient { DefaultRequestHeaders = { { "ApiKey", "YOUR_API_KEY" } } };
                httpClient.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                httpClient.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                httpClient.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                httpClient.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                httpClient.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                string cadenaAPI = new Configuracion().URLServicioAPI() + "/" + "API.asmx/" + "GetOrdenesFabricacionDevolucion";

                if (IDOrden > 0)
                {
                    // IDOrden is the sole parameter, so it opens the query with "?". For example,
                    // 42 gives .../GetOrdenesFabricacionDevolucion?IDOrden=42, while 0 or less
                    // sends no query string at all.
                    cadenaAPI = cadenaAPI + "?IDOrden=" + IDOrden.ToString();
                }



                var response = await httpClient.GetAsync(cadenaAPI);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<ResponseOrdenFabricacion>(Utils.RemplazaCadenaNullJson(result));
                }

                Crashes.TrackError(new Exception("FabricacionService # GetOrdenesFabricacionDevolucion # " + cadenaAPI + " # " + request + " # " + response.StatusCode.ToString() + " # " + response.RequestMessage?.RequestUri));
                // As in the other methods, Message carries the status code name, for example
                // "InternalServerError" for a 500.
                return new ResponseOrdenFabricacion
                {
                    IsSuccess = false,
                    Message = response.StatusCode.ToString()
                };


            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseOrdenFabricacion
                {
                    IsSuccess = false,
                    Message = ex.Message
                };

            }

        }

        /// <summary>
        /// Fetches the materials of several orders in one request from
        /// GetOrdenesFabricacionMateriales.
        /// </summary>
        public async Task<ResponseOrdenFabricacionMateriales> GetMaterialesOrdenesFabricacion(string sIDsOrdenes)
        {
            try
            {
                Request objRequest = new Request { };

                var request = JsonConvert.SerializeObject(objRequest);

                var content = new StringContent(request, Encoding.UTF8, "application/json");

                var httpClient = new System.Net.Http.HttpClient { DefaultRequestHeaders = { { "ApiKey", "YOUR_API_KEY" } } };
                httpClient.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                httpClient.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                httpClient.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                httpClient.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                httpClient.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                string cadenaAPI = new Configuracion().URLServicioAPI() + "/" + "API.asmx/" + "GetOrdenesFabricacionMateriales";

                // sIDsOrdenes is placed in IDOrdenes exactly as given, so the caller decides its
                // separator and any encoding. A null argument throws on ToString, and the caller
                // gets back a failed response.
                cadenaAPI = cadenaAPI + "?IDOrdenes=" + sIDsOrdenes.ToString();


                var response = await httpClient.GetAsync(cadenaAPI);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<ResponseOrdenFabricacionMateriales>(Utils.RemplazaCadenaNullJson(result));
                }

                Crashes.TrackError(new Exception("FabricacionService # GetMaterialesOrdenesFabricacion # " + cadenaAPI + " # " + request + " # " + response.StatusCode.ToString() + " # " + response.RequestMessage?.RequestUri));
                return new ResponseOrdenFabricacionMateriales
                {
                    IsSuccess = false,
                    Message = response.StatusCode.ToString()
                };


            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseOrdenFabricacionMateriales
                {
                    IsSuccess = false,
                    Message = ex.Message
                };

            }

        }

        /// <summary>
        /// Fetches one material line identified by order, warehouse and component from
        /// GetOrdenesFabricacionLineaMaterial. It reuses the response type of the materials list.
        /// </summary>
        public async Task<ResponseOrdenFabricacionMateriales> GetLineaMaterialOrdenFabricacion(string sIDOrden, string sIDAlmacen, string sIDComponente)
        {
            try
            {
                Request objRequest = new Request { };

                var request = JsonConvert.SerializeObject(objRequest);

                var content = new StringContent(request, Encoding.UTF8, "application/json");

                // Same identity headers as the other methods, here added one at a time.
                var client = new System.Net.Http.HttpClient();
                client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());



                string cadenaAPI = new Configuracion().URLServicioAPI() + "/" + "API.asmx/" + "GetOrdenesFabricacionLineaMaterial";

                // Each value is percent-encoded, so "A 1/B" becomes "A%201%2FB". A null argument
                // makes EscapeDataString throw, and the catch returns a failed response.
                cadenaAPI = cadenaAPI + "?IDOrden=" + Uri.EscapeDataString(sIDOrden) + "&IDAlmacen=" + Uri.EscapeDataString(sIDAlmacen) + "&IDComponente=" + Uri.EscapeDataString(sIDComponente);


                var response = await client.GetAsync(cadenaAPI);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();

                    return JsonConvert.DeserializeObject<ResponseOrdenFabricacionMateriales>(Utils.RemplazaCadenaNullJson(result));
                }

                Crashes.TrackError(new Exception("FabricacionService # GetLineaMaterialOrdenFabricacion # " + cadenaAPI + " # " + request + " # " + response.StatusCode.ToString() + " # " + response.RequestMessage?.RequestUri));
                return new ResponseOrdenFabricacionMateriales
                {
                    IsSuccess = false,
                    Message = response.StatusCode.ToString()
                };


            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseOrdenFabricacionMateriales
                {
                    IsSuccess = false,
                    Message = ex.Message
                };

            }

        }


        /// <summary>
        /// Posts a list of material transfers. It is the one method here that sends a JSON body,
        /// with the list wrapped in RequestTransferenciaMaterialOF under Transferencia.
        /// </summary>
        public async Task<ResponseTransferencia> SetTransferenciaMateriales(List<Models.Stocks.TransferenciaMaterial> transferencia, bool esPorMatricula)
        {
            try
            {
                RequestTransferenciaMaterialOF objRequest = new RequestTransferenciaMaterialOF
                {
                    Transferencia = transferencia
                };

                var request = JsonConvert.SerializeObject(objRequest);

                var content = new StringContent(request, Encoding.UTF8, "application/json");

                var httpClient = new System.Net.Http.HttpClient { DefaultRequestHeaders = { { "ApiKey", "YOUR_API_KEY" } } };
                httpClient.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                httpClient.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                httpClient.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                httpClient.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                httpClient.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());

                string cadenaAPI = new Configuracion().URLServicioAPI() + "/" + "API.asmx/";

                // esPorMatricula selects the SetRealizarTransferenciaMaterialMatriculaOF endpoint,
                // otherwise SetRealizarTransferenciaMaterialOF. The body is identical for both.
                if (esPorMatricula)
                {
                    cadenaAPI = cadenaAPI + "SetRealizarTransferenciaMaterialMatriculaOF";
                }
                else
                {
                    cadenaAPI = cadenaAPI + "SetRealizarTransferenciaMaterialOF";
                }

                // POST rather than GET, because the transfer list travels in content.
                var response = await httpClient.PostAsync(cadenaAPI, content);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<ResponseTransferencia>(Utils.RemplazaCadenaNullJson(result));
                }

                // Here request is the full serialized transfer list, so the error report includes
                // every line that was sent.
                Crashes.TrackError(new Exception("FabricacionService # SetTransferenciaMateriales # " + cadenaAPI + " # "  + request + " # " + response.StatusCode.ToString() + " # " + response.RequestMessage?.RequestUri));
                return new ResponseTransferencia
                {
                    IsSuccess = false,
                    Message = response.StatusCode.ToString()
                };


            }
            catch (Exception ex)
            {
                // An exception inside the try block is returned as a failed response, so the
                // caller must check IsSuccess to learn whether the transfer went through.
                Crashes.TrackError(ex);
                return new ResponseTransferencia
                {
                    IsSuccess = false,
                    Message = ex.Message
                };

            }

        }
    }
}
