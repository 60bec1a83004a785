/*
 * Posts a parameter object as JSON to an endpoint built from a base URL taken from an environment
 * variable (with a fixed default), and deserializes the reply into the requested type. Failed
 * attempts bump a shared error counter and are retried after a pause, up to ten times, before an
 * exception is thrown.
 */
using System.Net.Http.Headers;
using Newtonsoft.Json;
using FenvilorImportador.Models;

namespace FenvilorImportador.Services
{
    public static class APIServices
    {
        public static async Task<T> ConsultaPadrao<T>(string url, ParametroChamada param)
        {
            string apiConecta = Environment.GetEnvironmentVariable("FENVILOR_API_URL") ?? "https://app.fenvilor.com.br/api/v1/";
            string urlCompleta = apiConecta + url;
            using HttpClient http = new();
            http.Timeout = TimeSpan.FromMinutes(10);
            // Each pass is one attempt; only a success or an empty-result reply leaves early.
            for (int contador = 0; contador < 10; contador += 1)
            {
                try
                {
                    var json = JsonConvert.SerializeObject(param);
                    var content = new StringContent(json);
                    content.Headers.ContentType = MediaTypeHeaderValue.Parse("application/json");
                    var response = await http.PostAsync(urlCompleta, content);
                    var conteudoResponse = await response.Content.ReadAsStringAsync();
                    // A failed status whose body carries the client fault code means no data,
                    // returning default(T) without retry.
                    if (response.IsSuccessStatusCode)
                    {
                        return JsonConvert.DeserializeObject<T>(conteudoResponse) ?? default(T);
                    }
                    else if (RetornoAPIEstaVazio(conteudoResponse)) return default(T);
                    else throw new Exception();
                }
                catch (Exception)
                {
                    // Timeouts, failed statuses and deserialization errors all land here and
                    // count.
                    ContadorErrosAPI.Erros += 1;
                }
                await Task.Run(() => Thread.Sleep(10000));
            }
            throw new Exception("Erro ao realizar a consulta");
        }

        /// <summary>
        /// Lowercasing first makes the fault-code match case-insensitive.
        /// </summary>
        static bool RetornoAPIEstaVazio(string conteudoResponse) => conteudoResponse.ToLower().Contains("soap-env:client-5113");
    }
}
