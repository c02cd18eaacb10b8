/*
 * Calls purchasing endpoints on the remote API.asmx service and maps their JSON replies onto the
 * Compras response models. Every public method follows one path. It builds a new HttpClient and
 * attaches six headers: an API key plus the selected company, session user and password, device
 * identifier and device version, all read from Utils. It then forms the endpoint URL from
 * Configuracion's base address, sends the request, and deserializes the body after passing it
 * through Utils.RemplazaCadenaNullJson. A non-success status, or any exception inside the method
 * body, is reported with Crashes.TrackError and returned as a response object with IsSuccess
 * false.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net.Http;
using Xamarin.Forms;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Microsoft.AppCenter.Crashes;
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models.Compras;

namespace TorvaRen.SYDALOR.Services
{
    /// <summary>
    /// The class has no fields, so calls share no state and need no particular order; every input
    /// comes from the arguments or from values Utils reads at call time.
    /// </summary>
    public class ComprasService
    {
        /// <summary>
        /// Requests GetArticulosPendientesRecepcionarPedidosCompra for one order. sIDPedido is
        /// placed into the query string exactly as passed, so it must already be URL-safe; an id
        /// containing &amp; or # would change the query the server receives.
        /// </summary>
        public async Task<ResponsePedidoLinea> GetArticulosPendientesPedido(string sIDPedido)
        {
            try
            {
                // The Request body is empty, and this method sends a GET. Its serialized JSON text
                // is kept in request so it can appear in the error report built below.
                Request requestModel = new Request
                {
                };

                string request = JsonConvert.SerializeObject(requestModel);
                var content = new StringContent(request, Encoding.UTF8, "application/json");

                var client = new HttpClient();
                // These headers go on DefaultRequestHeaders, so they travel with every request
                // this client sends. HttpRequestHeaders.Add validates names and values and throws
                // FormatException on an invalid one; the catch then turns that into a failure
                // result.
                client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");
                // Each Utils value is converted with ToString. If one of these calls returns null,
                // ToString throws NullReferenceException, and the method returns a failure
                // response carrying that exception's message.
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());
                // The URL is the base address from a new Configuracion instance, then /API.asmx/
                // and the operation name, then the query. For example, with base B and sIDPedido
                // "42" it becomes
                // B/API.asmx/GetArticulosPendientesRecepcionarPedidosCompra?IDPedido=42.
                string cadenaAPI = $@"{new Configuracion().URLServicioAPI()}/API.asmx/GetArticulosPendientesRecepcionarPedidosCompra?IDPedido={sIDPedido}";

                // GetAsync throws only for transport failures, cancellation or timeout. HTTP error
                // codes come back as a normal response and are handled by the status check below.
                var response = await client.GetAsync(cadenaAPI);
                
                // IsSuccessStatusCode is true only for status codes 200 through 299; every other
                // code goes to the else branch.
                if (response.IsSuccessStatusCode)
                {
                    // The raw body goes through Utils.RemplazaCadenaNullJson before it is
                    // deserialized. If the body is not valid JSON for ResponsePedidoLinea,
                    // JsonConvert throws, and the catch block handles it.
                    return JsonConvert.DeserializeObject<ResponsePedidoLinea>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));
                }
                else
                {
                    // The tracked message joins an operation label, the URL, the serialized
                    // request, the status code and the final request URI, separated by " # ". The
                    // label here is GetArticulosPedido, not the method name, so search reports for
                    // that text.
                    Crashes.TrackError(new Exception($@"ComprasService # GetArticulosPedido # {cadenaAPI} # {request} # {response.StatusCode} # {response.RequestMessage?.RequestUri}"));
                    // Message holds the HttpStatusCode enum name rather than the number. For
                    // example, a 404 gives "NotFound" and a 500 gives "InternalServerError".
                    return new ResponsePedidoLinea()
                    {
                        IsSuccess = false,
                        Message = response.StatusCode.ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                // This catches anything thrown in the try, from building headers to deserializing.
                // It records the exception object itself and returns its Message so the caller can
                // show it.
                Crashes.TrackError(ex);
                return new ResponsePedidoLinea()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }
        /// <summary>
        /// Calls GetProveedoresConPedidosCompraPendientes with sCodAlmacen as the IDAlmacen query
        /// value. The value is not escaped, so the same URL-safety precondition as in
        /// GetArticulosPendientesPedido applies.
        /// </summary>
        public async Task<ResponseProveedor> GetProveedores(string sCodAlmacen)
        {
            try
            {
                Request requestModel = new Request
                {
                };

                string request = JsonConvert.SerializeObject(requestModel);
                var content = new StringContent(request, Encoding.UTF8, "application/json");

                var client = new HttpClient();
                client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());
                // With base B and sCodAlmacen "01", the request goes to
                // B/API.asmx/GetProveedoresConPedidosCompraPendientes?IDAlmacen=01.
                string cadenaAPI = $@"{new Configuracion().URLServicioAPI()}/API.asmx/GetProveedoresConPedidosCompraPendientes?IDAlmacen={sCodAlmacen}";

                var response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<ResponseProveedor>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));
                }
                else
                {
                    // Here the report label matches the method name, GetProveedores.
                    Crashes.TrackError(new Exception($@"ComprasService # GetProveedores # {cadenaAPI} # {request} # {response.StatusCode} # {response.RequestMessage?.RequestUri}"));
                    return new ResponseProveedor()
                    {
                        IsSuccess = false,
                        Message = response.StatusCode.ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseProveedor()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }
        /// <summary>
        /// Sends sCodProveedor unescaped as IDProveedor. It returns ResponsePedido, the same type
        /// as GetPedidos, so callers can handle either result the same way.
        /// </summary>
        public async Task<ResponsePedido> GetPedidosProveedor(string sCodProveedor)
        {
            try
            {
                Request requestModel = new Request
                {
                };

                string request = JsonConvert.SerializeObject(requestModel);
                var content = new StringContent(request, Encoding.UTF8, "application/json");

                var client = new HttpClient();
                client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());
                // The only difference from GetPedidos is the endpoint and the query key: this one
                // filters by IDProveedor, GetPedidos by IDAlmacen.
                string cadenaAPI = $@"{new Configuracion().URLServicioAPI()}/API.asmx/GetPedidosCompraRecepcionProveedor?IDProveedor={sCodProveedor}";

                var response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<ResponsePedido>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));
                }
                else
                {
                    Crashes.TrackError(new Exception($@"ComprasService # GetPedidosProveedor # {cadenaAPI} # {request} # {response.StatusCode} # {response.RequestMessage?.RequestUri}"));
                    return new ResponsePedido()
                    {
                        IsSuccess = false,
                        Message = response.StatusCode.ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponsePedido()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }
        /// <summary>
        /// Sends sCodAlmacen unescaped as IDAlmacen to GetPedidosCompraRecepcion. Failures come
        /// back as a ResponsePedido whose Message holds the status name or the exception text.
        /// </summary>
        public async Task<ResponsePedido> GetPedidos(string sCodAlmacen)
        {
            try
            {
                Request requestModel = new Request
                {
                };

                string request = JsonConvert.SerializeObject(requestModel);
                var content = new StringContent(request, Encoding.UTF8, "application/json");

                var client = new HttpClient();
                client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());
                string cadenaAPI = $@"{new Configuracion().URLServicioAPI()}/API.asmx/GetPedidosCompraRecepcion?IDAlmacen={sCodAlmacen}";

                var response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<ResponsePedido>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));
                }
                else
                {
                    Crashes.TrackError(new Exception($@"ComprasService # GetPedidos # {cadenaAPI} # {request} # {response.StatusCode} # {response.RequestMessage?.RequestUri}"));
                    return new ResponsePedido()
                    {
                        IsSuccess = false,
                        Message = response.StatusCode.ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponsePedido()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }
        /// <summary>
        /// Looks up data for one order line using three keys. It returns ResponsePedidoLinea, the
        /// same type GetArticulosPendientesPedido returns, so both results can be handled by the
        /// same code.
        /// </summary>
        public async Task<ResponsePedidoLinea> GetInfoLineaPedidos(string sIDArticulo,string sNPedido,int IDLineaPedido)
        {
            try
            {
                Request requestModel = new Request
                {
                };

                string request = JsonConvert.SerializeObject(requestModel);
                var content = new StringContent(request, Encoding.UTF8, "application/json");

                var client = new HttpClient();
                client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());
                // Uri.EscapeDataString turns "A B&C" into "A%20B%26C", so spaces and ampersands in
                // the article id or order number stay inside their own parameter. A null string
                // makes EscapeDataString throw ArgumentNullException, which the catch returns as a
                // failure. IDLineaPedido is an int and is formatted directly.
                string cadenaAPI = $@"{new Configuracion().URLServicioAPI()}/API.asmx/GetLineaPedidosCompraArticulo?IDArticulo={Uri.EscapeDataString(sIDArticulo)}&NPedido={Uri.EscapeDataString(sNPedido)}&IDLineaPedido={IDLineaPedido}";

                var response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<ResponsePedidoLinea>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));
                }
                else
                {
                    Crashes.TrackError(new Exception($@"ComprasService # GetInfoLineaPedidos # {cadenaAPI} # {request} # {response.StatusCode} # {response.RequestMessage?.RequestUri}"));
                    return new ResponsePedidoLinea()
                    {
                        IsSuccess = false,
                        Message = response.StatusCode.ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponsePedidoLinea()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }

        //Obetner líneas que ya existen leídas pero no terminadas
        public async Task<ResponseRecepcionPedidoCompra> GetLineasRecepcionadasCompraTerminal()
        {
            // No argument narrows this query. The only filter is the fixed Terminado=0 in the URL,
            // along with the identity headers added below.
            try
            {
                Request requestModel = new Request
                {
                };

                string request = JsonConvert.SerializeObject(requestModel);
                var content = new StringContent(request, Encoding.UTF8, "application/json");

                // The nested collection initializer calls Add on the client's existing
                // DefaultRequestHeaders. This gives the same result as adding ApiKey after
                // construction, as GetArticulosPendientesPedido does.
                var client = new HttpClient()
                {
                    DefaultRequestHeaders = { { "ApiKey", "YOUR_API_KEY" } }
                };
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());
                // Terminado=0 is hard-coded, so this method cannot request lines with any other
                // Terminado value.
                string cadenaAPI = $@"{new Configuracion().URLServicioAPI()}/API.asmx/GetLineasRecepcionadasCompraTerminal?Terminado=0";

                var response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<ResponseRecepcionPedidoCompra>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));
                }
                else
                {
                    Crashes.TrackError(new Exception($@"ComprasService # GetLineasRecepcionadasCompraTerminal # {cadenaAPI} # {request} # {response.StatusCode} # {response.RequestMessage?.RequestUri}"));
                    return new ResponseRecepcionPedidoCompra()
                    {
                        IsSuccess = false,
                        Message = response.StatusCode.ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseRecepcionPedidoCompra()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }
        /// <summary>
        /// Wraps the list in RequestRecepcionLineaCompra.LineaRecepcion and POSTs it as JSON. An
        /// empty list is sent as an empty JSON array. A null list serializes as
        /// "LineaRecepcion":null under Newtonsoft's default settings, so both cases still reach the
        /// server.
        /// </summary>
        public async Task<ResponseRecepcionPedidoCompra> SetLineaPedidoRecepcion(List<PedidoCompraRecepcion> lineasRecepcionCompras)
        {
            try
            {
                RequestRecepcionLineaCompra requestModel = new RequestRecepcionLineaCompra
                {
                    LineaRecepcion = lineasRecepcionCompras
                };

                // Serialization happens inside the try, so a JsonSerializationException from the
                // line objects, such as a self-referencing loop, becomes a failure result instead
                // of propagating.
                string request = JsonConvert.SerializeObject(requestModel);
                var content = new StringContent(request, Encoding.UTF8, "application/json");

                
                var client = new HttpClient()
                {
                    DefaultRequestHeaders = { { "ApiKey", "YOUR_API_KEY" } }
                };
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());
                string cadenaAPI = $@"{new Configuracion().URLServicioAPI()}/API.asmx/SetInsertarLineaRecepcionCompra";

                // StringContent sets the Content-Type header to application/json with charset
                // utf-8, and the body is the JSON serialized above.
                var response = await client.PostAsync(cadenaAPI, content);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<ResponseRecepcionPedidoCompra>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));
                }
                else
                {
                    // The logged request text contains every serialized line, so a failed upload's
                    // report shows exactly what was posted.
                    Crashes.TrackError(new Exception($@"ComprasService # SetLineaPedidoRecepcion # {cadenaAPI} # {request} # {response.StatusCode} # {response.RequestMessage?.RequestUri}"));
                    return new ResponseRecepcionPedidoCompra()
                    {
                        IsSuccess = false,
                        Message = response.StatusCode.ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseRecepcionPedidoCompra()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }
        /// <summary>
        /// Sends a GET to SetMarcarTramitadasLineasTerminal with no query parameters, so no
        /// argument here selects which lines are affected. Only the URL and the identity headers go
        /// to the server.
        /// </summary>
        public async Task<ResponseRecepcionPedidoCompra> SetTramitarLineasPedidoRecepcion()
        {
            try
            {
                Request requestModel = new Request
                {
                };

                string request = JsonConvert.SerializeObject(requestModel);
                var content = new StringContent(request, Encoding.UTF8, "application/json");

                var client = new HttpClient()
                {
                    DefaultRequestHeaders = { { "ApiKey", "YOUR_API_KEY" } }
                };
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());
                string cadenaAPI = $@"{new Configuracion().URLServicioAPI()}/API.asmx/SetMarcarTramitadasLineasTerminal";

                // GetAsync sends no body, so the call carries only the URL and headers.
                var response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    return JsonConvert.DeserializeObject<ResponseRecepcionPedidoCompra>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));
                }
                else
                {
                    Crashes.TrackError(new Exception($@"ComprasService # SetTramitarLineasPedidoRecepcion # {cadenaAPI} # {request} # {response.StatusCode} # {response.RequestMessage?.RequestUri}"));
                    return new ResponseRecepcionPedidoCompra()
                    {
                        IsSuccess = false,
                        Message = response.StatusCode.ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseRecepcionPedidoCompra()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }

        /// <summary>
        /// iRegistro is formatted into IDRegistro as a plain integer, e.g. 17 gives ?IDRegistro=17.
        /// Zero and negative values are sent as they are, with no check here.
        /// </summary>
        public async Task<ResponseRecepcionPedidoCompra> SetEliminarLineasRecepcionTerminal(int iRegistro)
        {
            try
            {
                Request requestModel = new Request
                {
                };

                string request = JsonConvert.SerializeObject(requestModel);
                var content = new StringContent(request, Encoding.UTF8, "application/json");

                var client = new HttpClient();
                client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());
                // An int needs no escaping, so this URL is safe to build by interpolation whatever
                // value iRegistro holds.
                string cadenaAPI = $@"{new Configuracion().URLServicioAPI()}/API.asmx/SetEliminarLineasRecepcionTerminal?IDRegistro={iRegistro}";

                var response = await client.GetAsync(cadenaAPI);

                if (response.IsSuccessStatusCode)
                {
                    // On success it returns ResponseRecepcionPedidoCompra, the same type as the
                    // listing, upload and tramitar calls, so callers handle all four the same way.
                    return JsonConvert.DeserializeObject<ResponseRecepcionPedidoCompra>(Utils.RemplazaCadenaNullJson(await response.Content.ReadAsStringAsync()));
                }
                else
                {
                    Crashes.TrackError(new Exception($@"ComprasService # SetEliminarLineasRecepcionTerminal # {cadenaAPI} # {request} # {response.StatusCode} # {response.RequestMessage?.RequestUri}"));
                    return new ResponseRecepcionPedidoCompra()
                    {
                        IsSuccess = false,
                        Message = response.StatusCode.ToString()
                    };
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
                return new ResponseRecepcionPedidoCompra()
                {
                    IsSuccess = false,
                    Message = ex.Message
                };
            }
        }
    }
}
