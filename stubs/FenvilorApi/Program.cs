/*
 * Stand-in for the Fenvilor ERP's JSON API, which cannot be reached from here. Usage:
 *   dotnet FenvilorApi.dll PORTA [dados.json]
 * It listens on 127.0.0.1:PORTA and answers from its data file until Ctrl+C; point the Importador
 * at it with FENVILOR_API_URL=http://127.0.0.1:PORTA/api/v1/.
 */
using FenvilorApi;

if (args.Length < 1 || !int.TryParse(args[0], out var porta))
{
    Console.WriteLine("Uso: FenvilorApi PORTA [dados.json]");
    return 1;
}

var dados = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "dados.json");
using var servidor = new ServidorFenvilor(porta, dados);
Console.WriteLine($"API Fenvilor (substituta) em {servidor.Endereco}");

var fim = new TaskCompletionSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; fim.TrySetResult(); };
await fim.Task;
return 0;
