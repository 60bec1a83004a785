/*
 * Holds one client record with up to five phone slots and turns it into display values: a joined
 * phone string, the e-mail, and the CNPJ split into its first eight digits and the next four. When
 * there is no document, or the client is foreign, both parts fall back to fixed values instead.
 */
using FenvilorImportador.Helpers;

namespace FenvilorImportador.Models;

public class Cliente
{
	public string Id { get; set; } = string.Empty;
	public string codigoCliente { get; set; } = string.Empty;
	public string cnpjCpf { get; set; } = string.Empty;
	public string nomeFantasia { get; set; } = string.Empty;
	public string endereco { get; set; } = string.Empty;
	public string numero { get; set; } = string.Empty;
	public string bairro { get; set; } = string.Empty;
	public string cidade { get; set; } = string.Empty;
	public string estado { get; set; } = string.Empty;
	public string cep { get; set; } = string.Empty;
	public bool exterior { get; set; }
	public string ddd1 { get; set; } = string.Empty;
	public string ddd2 { get; set; } = string.Empty;
	public string ddd3 { get; set; } = string.Empty;
	public string ddd4 { get; set; } = string.Empty;
	public string ddd5 { get; set; } = string.Empty;
	public string telefone1 { get; set; } = string.Empty;
	public string telefone2 { get; set; } = string.Empty;
	public string telefone3 { get; set; } = string.Empty;
	public string telefone4 { get; set; } = string.Empty;
	public string telefone5 { get; set; } = string.Empty;
	public string email { get; set; } = string.Empty;

	/// <summary>
	/// Only slots with a non-empty phone are kept, so skipped slots leave no stray separator. The
	/// area code is always prefixed with a space, even when empty: phone1 "3333-4444" with area
	/// code "11", plus phone3 "9999" with no area code, gives "11 3333-4444 /  9999".
	/// </summary>
	public string GetTelefones()
	{
		var lista = new List<string>();
		if (!string.IsNullOrEmpty(telefone1))
			lista.Add(ddd1 + " " + telefone1);

		if (!string.IsNullOrEmpty(telefone2))
			lista.Add(ddd2 + " " + telefone2);

		if (!string.IsNullOrEmpty(telefone3))
			lista.Add(ddd3 + " " + telefone3);

		if (!string.IsNullOrEmpty(telefone4))
			lista.Add(ddd4 + " " + telefone4);

		if (!string.IsNullOrEmpty(telefone5))
			lista.Add(ddd5 + " " + telefone5);

		return string.Join(" / ", lista);
	}

	public string GetEmail()
	{
		if (string.IsNullOrEmpty(email)) return "";
		return email.Left(100);
	}

	/// <summary>
	/// Dots, slashes and dashes are removed first. For "12.345.678/0001-95" this gives
	/// "12345678000195", and the result is "12345678". A string shorter than eight digits is
	/// returned whole.
	/// </summary>
	public string GetCNPJParteInicial()
	{
		if (string.IsNullOrEmpty(cnpjCpf))
			return "cod-" + codigoCliente;

		if (exterior)
			return "cod-" + codigoCliente;

		string cnpj = cnpjCpf.Replace(".", "").Replace("/", "").Replace("-", "");
		if (cnpj.Length < 8)
			return cnpj;

		return cnpj[0..8];
	}

	/// <summary>
	/// Uses the same cleaning as the initial part. For "12.345.678/0001-95" the result is "0001". A
	/// CPF such as "123.456.789-01" has only 11 digits, so it returns "".
	/// </summary>
	public string GetCNPJParteFinal()
	{
		if (string.IsNullOrEmpty(cnpjCpf))
			return "0000";

		if (exterior)
			return "0000";

		string cnpj = cnpjCpf.Replace(".", "").Replace("/", "").Replace("-", "");
		if (cnpj.Length < 12)
			return "";

		return cnpj[8..12];
	}
}
