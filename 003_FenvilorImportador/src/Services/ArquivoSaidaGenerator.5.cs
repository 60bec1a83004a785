using Fenvilor.Core;
using FenvilorImportador.Models;
using Serilog;

namespace FenvilorImportador.Services;

public partial class ArquivoSaidaGenerator
{
}
