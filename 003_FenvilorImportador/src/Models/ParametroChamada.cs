/*
 * Builds the JSON body for an API call: the call name, the app key and secret, and a param list
 * holding one dictionary of arguments, serialized whole by ToString through Newtonsoft.Json.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace FenvilorImportador.Models
{
    public class ParametroChamada
    {
        public ParametroChamada(string call, string app_key, string app_secret)
        {
            this.call = call;
            this.app_key = app_key;
            this.app_secret = app_secret;
            this.param = new List<Dictionary<string, string>>();
            param.Add(new Dictionary<string, string>());
        }

        public string call { get; set; }
        public string app_key { get; set; }
        public string app_secret { get; set; }
        public List<Dictionary<string, string>> param { get; set; }

        /// <summary>
        /// Writes into the single dictionary the constructor creates, overwriting an existing key
        /// instead of throwing; if param is replaced with an empty list, param[0] throws.
        /// </summary>
        public void SetParam(string key, string value)
        {
            if (this.param[0].ContainsKey(key))
            {
                this.param[0][key] = value;
                return;
            }

            this.param[0].Add(key, value);
        }

        public override string ToString()
        {
            return JsonConvert.SerializeObject(this);
        }
    }
}
