/*
 * Loads and saves the whole configuration, made of companies plus global parameters, as JSON in
 * config-importador.json in the program's directory. GetPreferencias first writes a default file
 * if none exists, then reads and deserializes it. Salvar serializes the current instance over the
 * same path. Failures are rethrown wrapped in Exception, with the cause as the inner exception.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace Fenvilor.Core
{
    public class Preferencias
    {
        [JsonPropertyName("empresas")]
        public List<Empresa> Empresas { get; set; } = [];

        [JsonPropertyName("parametros")]
        public Parametros Parametros { get; set; } = new Parametros();

        private static readonly string _filePath = GetFilePath();

        private static string GetFilePath()
        {
            // Takes the directory of the program path given as the first command-line argument.
            var appLocation = Path.GetDirectoryName(Environment.GetCommandLineArgs()[0]);
            return Path.Combine(appLocation!, "config-importador.json");
        }

        public static Preferencias GetPreferencias()
        {
            try
            {
                CriaArquivoSeNaoExistir();
                string? json = File.ReadAllText(_filePath);
                if (string.IsNullOrEmpty(json))
                {
                    throw new Exception("Preferências não encontradas");
                }

                // Case-insensitive names and trailing commas let hand-edited files still load.
                var jsonOptions = new JsonSerializerOptions
                {
                    PropertyNameCaseInsensitive = true,
                    AllowTrailingCommas = true
                };
                // A JSON literal null deserializes to null and becomes an error here.
                return JsonSerializer.Deserialize<Preferencias>(json, jsonOptions) ?? throw new Exception("Erro ao ler as preferências");
            }
            catch (Exception e)
            {
                throw new Exception("Erro ao ler preferências", e);
            }
        }

        public void Salvar()
        {
            try
            {
                var opcoes = new JsonSerializerOptions
                {
                    WriteIndented = true
                };
                string? json = JsonSerializer.Serialize(this, opcoes) ?? throw new Exception("Erro ao criar arquivo de preferêcias");
                File.WriteAllText(_filePath, json);
            }
            catch (Exception e)
            {
                throw new Exception("Erro ao salvar preferências", e);
            }
        }

        static private void CriaArquivoSeNaoExistir()
        {
            if (!File.Exists(_filePath))
            {
                // A default instance writes an empty company list and default parameters.
                new Preferencias().Salvar();
            }
        }
    }
}
