/*
 * Calls a remote web service whose base URL comes from Configuracion: one method reads the API
 * version, two read user groups and users, and one posts a list of users to create, change or
 * delete. Each method builds the endpoint URL, sends a GET or POST, and on a 2xx status passes the
 * body through Utils.RemplazaCadenaNullJson and deserialises it with Json.NET into its response
 * model. On any other status, or on any exception, it reports to App Center Crashes and returns a
 * response with IsSuccess false. The class keeps no state: each call makes its own HttpClient and
 * Configuracion. Three of the four methods send session headers for company, user, password and
 * device, read from Utils at call time; GetVersionAPI sends none.
 */
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models;
using Configuracion = TorvaRen.SYDALOR.Helpers.Configuracion;
using TorvaRen.SYDALOR.Models.Administracion;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace TorvaRen.SYDALOR.Services
{
    /// <summary>
    /// There are no fields, so instances are interchangeable and calls do not depend on each
    /// other's order.
    /// </summary>
    public class AdministracionService
    {
        public AdministracionService()
        {

        }

        /// <summary>
        /// Obtener version API
        /// </summary>
        /// <returns></returns>
        public async Task<Response> GetVersionAPI()
        {

            // Network, URL and deserialisation errors are all caught here, so callers get a
            // failure Response instead of an exception and must check IsSuccess.
            try
            {   

                //Ejecuto servicio
                HttpClient client = new HttpClient();

                Configuracion settings = new Configuracion();
                // With a base URL B, this produces B/API.asmx/GetVersionAPI; the other methods
                // follow the same pattern with their own operation names.
                var cadenaAPI = settings.URLServicioAPI() + "/" + "API.asmx/" + "GetVersionAPI";
                HttpResponseMessage response = await client.GetAsync(cadenaAPI);

                // Only 2xx statuses are deserialised; for any other status the body is never read.
                if (response.IsSuccessStatusCode)
                {
                    //Obtengo resultado
                    var result = await response.Content.ReadAsStringAsync();
                    // The body goes through this helper before parsing, and every method in this
                    // class keeps that order.
                    result = Utils.RemplazaCadenaNullJson(result);
                    // Malformed JSON throws inside the try and becomes a failure Response in the
                    // catch below.
                    Response respuestaServicio = JsonConvert.DeserializeObject<Response>(result);

                    return respuestaServicio;
                }
                else
                {
                    //En caso de un error en el servicio
                    Crashes.TrackError(new Exception("AdministracionService # GetVersionAPI # " + cadenaAPI + " # " + "" + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));
                    // The message is the enum name of the status, so a 404 yields "NotFound". The
                    // empty slot in the error text stands where the other methods log the request
                    // JSON.
                    return new Response { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }               
            catch (Exception ex)
            {   
                //Error catch de sistema
                Crashes.TrackError(ex);
                // For caught exceptions, the failure carries the exception text instead of a
                // status name.
                return new Response { IsSuccess = false, Message = ex.Message };
            }

        }


        /// <summary>
        /// Obtener grupos usuario para edicion/creacion de usuario
        /// </summary>
        /// <returns></returns>
        public async Task<ResponseGruposUsuario> GetGruposUsuarios()
        {

            try
            {

                // A default request is serialised only so that its JSON can go into the error
                // report below; the GET itself carries no body.
                Helpers.Request Request = new Helpers.Request();

                var json = JsonConvert.SerializeObject(Request);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                //Ejecuto servicio
                HttpClient client = new HttpClient();

                // The identity headers are read from the session on every call, so a change of
                // company or user affects the next request. If a helper returns null, the ToString
                // call throws and the catch turns it into a failure result.
                client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Helpers.Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Helpers.Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Helpers.Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Helpers.Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Helpers.Utils.GetVersionDispositivo().ToString());

                Configuracion settings = new Configuracion();
                var cadenaAPI = settings.URLServicioAPI() + "/" + "API.asmx/" + "GetGruposAplicacion";
                // The server receives only the headers and the URL.
                HttpResponseMessage response = await client.GetAsync(cadenaAPI);


                if (response.IsSuccessStatusCode)
                {
                    //Obtengo resultado
                    var result = await response.Content.ReadAsStringAsync();
                    result = Utils.RemplazaCadenaNullJson(result);

                    // Deserialisation targets ResponseGruposUsuario, so this service's failures
                    // share the IsSuccess and Message shape used by the constructed results.
                    ResponseGruposUsuario respuestaServicio = JsonConvert.DeserializeObject<ResponseGruposUsuario>(result);

                    return respuestaServicio;
                }
                else
                {
                    //En caso de un error en el servicio
                    Crashes.TrackError(new Exception("AdministracionService # GetGruposUsuarios # " + cadenaAPI + " # " + json.ToString() + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));

                    // Same status-name message as GetVersionAPI, but in the group response type.
                    return new ResponseGruposUsuario { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                //Error catch de sistema
                Crashes.TrackError(ex);
                return new ResponseGruposUsuario { IsSuccess = false, Message = ex.Message };
            }

        }


        /// <summary>
        /// Obtener usuarios de sydalor tabla T0084
        /// </summary>
        /// <returns></returns>
        public async Task<ResponseUsuarioSYDALOR> GetUsuarios()
        {

            try
            {
                Helpers.Request Request = new Helpers.Request();

                var json = JsonConvert.SerializeObject(Request);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                //Ejecuto servicio
                HttpClient client = new HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Helpers.Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Helpers.Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Helpers.Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Helpers.Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Helpers.Utils.GetVersionDispositivo().ToString());

                Configuracion settings = new Configuracion();
                string parametros = "?Todos=1&Info=1";
                var cadenaAPI = settings.URLServicioAPI() + "/" + "API.asmx/" + "GetUsuariosLectoras" + parametros;
                HttpResponseMessage response = await client.GetAsync(cadenaAPI);


                if (response.IsSuccessStatusCode)
                {
                    //Obtengo resultado
                    var result = await response.Content.ReadAsStringAsync();
                    result = Utils.RemplazaCadenaNullJson(result);

                    // A successful body maps to ResponseUsuarioSYDALOR.
                    ResponseUsuarioSYDALOR respuestaServicio = JsonConvert.DeserializeObject<ResponseUsuarioSYDALOR>(result);

                    return respuestaServicio;
                }
                else
                {
                    //En caso de un error en el servicio
                    Crashes.TrackError(new Exception("AdministracionService # GetUsuarios # " + cadenaAPI + " # " + json.ToString() + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));

                    // Non-success statuses log the URL, the request JSON and the status before
                    // returning the failure.
                    return new ResponseUsuarioSYDALOR { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                //Error catch de sistema
                Crashes.TrackError(ex);
                return new ResponseUsuarioSYDALOR { IsSuccess = false, Message = ex.Message };
            }

        }



        /// <summary>
        /// Modificar/Eliminar/Crear usuaio
        /// </summary>
        /// <param name="usuario"></param>
        public async Task<Response> SetCrearUsuarioSYDALOR(List<UsuariosSYDALOR> usuario)
        {

            try
            {

                // The list is wrapped under the Usuario property, so with Json.NET defaults the
                // body is an object holding the users array instead of a bare array.
                RequestUsuarioSYDALOR Request = new RequestUsuarioSYDALOR
                {
                    Usuario = usuario
                };


                // This JSON is both the POST body and the text logged in the error report, so the
                // report shows exactly what was sent.
                var json = JsonConvert.SerializeObject(Request);
                var content = new StringContent(json, Encoding.UTF8, "application/json");

                //Ejecuto servicio
                HttpClient client = new HttpClient() { DefaultRequestHeaders = { { "ApiKey", "YOUR_API_KEY" } } };

                client.DefaultRequestHeaders.Add("IDEmpresa", Helpers.Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Helpers.Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Helpers.Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Helpers.Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Helpers.Utils.GetVersionDispositivo().ToString());

                Configuracion settings = new Configuracion();
                var cadenaAPI = settings.URLServicioAPI() + "/" + "API.asmx/" + "SetCreacionUsuario";
                // This is the only POST here; the body is sent as UTF-8 application/json.
                HttpResponseMessage response = await client.PostAsync(cadenaAPI, content);


                if (response.IsSuccessStatusCode)
                {
                    //Obtengo resultado
                    var result = await response.Content.ReadAsStringAsync();
                    result = Utils.RemplazaCadenaNullJson(result);
                    // The server's reply is read as a plain Response, so the caller learns the
                    // outcome only from IsSuccess and Message.
                    Response respuestaServicio = JsonConvert.DeserializeObject<Response>(result);

                    return respuestaServicio;
                }
                else
                {
                    //En caso de un error en el servicio
                    Crashes.TrackError(new Exception("AdministracionService # SetCrearUsuarioSYDALOR # " + cadenaAPI + " # " + json.ToString() + " # " + response.StatusCode + " # " + response.RequestMessage?.RequestUri));

                    return new Response { IsSuccess = false, Message = response.StatusCode.ToString() };
                }
            }
            catch (Exception ex)
            {
                //Error catch de sistema
                Crashes.TrackError(ex);
                // A failed call cannot show here whether the server applied any changes before the
                // error.
                return new Response { IsSuccess = false, Message = ex.Message };
            }

        }


    }
}
