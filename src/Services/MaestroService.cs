/*
 * Reads the global parameters from the server's GetParametrosGlobales endpoint. It uses the same
 * header set, URL building and failure handling as the manufacturing service, and keeps no state
 * between calls.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using TorvaRen.SYDALOR.Helpers;
using TorvaRen.SYDALOR.Models;
using Configuracion = TorvaRen.SYDALOR.Helpers.Configuracion;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;

namespace TorvaRen.SYDALOR.Services
{
    public class MaestroService
    {

        /// <summary>
        /// Takes no arguments and sends no query string; the result depends only on the company and
        /// user in the session headers.
        /// </summary>
        public async Task<ResponseParametro> GetParametrosGlobales()
        {
            try
            {
                Request objRequest = new Request { };

                var request = JsonConvert.SerializeObject(objRequest);

                // Only the serialized empty request is used afterwards, and only in the error
                // report.
                var content = new StringContent(request, Encoding.UTF8, "application/json");

                var client = new System.Net.Http.HttpClient();

                client.DefaultRequestHeaders.Add("ApiKey", "YOUR_API_KEY");
                client.DefaultRequestHeaders.Add("IDEmpresa", Utils.GetEmpresaSeleccionadaUsuario().ToString());
                client.DefaultRequestHeaders.Add("Usuario", Utils.GetDatUsuarioSesion("usuario").ToString());
                client.DefaultRequestHeaders.Add("Password", Utils.GetDatUsuarioSesion("password").ToString());
                client.DefaultRequestHeaders.Add("IdentDispositivo", Utils.GetIdentDispositivo().ToString());
                client.DefaultRequestHeaders.Add("VersionDispositivo", Utils.GetVersionDispositivo().ToString());


                string cadenaAPI = new Configuracion().URLServicioAPI() + "/" + "API.asmx/" + "GetParametrosGlobales";

                var response = await client.GetAsync(cadenaAPI);
                if (response.IsSuccessStatusCode)
                {
                    var result = await response.Content.ReadAsStringAsync();

                    return JsonConvert.DeserializeObject<ResponseParametro>(Utils.RemplazaCadenaNullJson(result));
                }

                // The report joins class, method, URL, empty request JSON, status name and request
                // URI with " # ".
                Crashes.TrackError(new Exception("MaestroService # GetParametrosGlobales # " + cadenaAPI + " # " + request + " # " + response.StatusCode.ToString() + " # " + response.RequestMessage?.RequestUri));
                return new ResponseParametro
                {
                    IsSuccess = false,
                    Message = response.StatusCode.ToString()
                };


            }
            catch (Exception ex)
            {
                // Network or JSON errors return IsSuccess false with the exception message instead
                // of propagating.
                Crashes.TrackError(ex);
                return new ResponseParametro
                {
                    IsSuccess = false,
                    Message = ex.Message
                };

            }

        }
    }
}
