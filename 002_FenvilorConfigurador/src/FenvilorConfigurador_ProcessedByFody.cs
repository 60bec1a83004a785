/// <summary>
/// Declares string constants recording the Fody and PropertyChanged tooling versions.
/// </summary>
internal class FenvilorConfigurador_ProcessedByFody {
    internal const string FodyVersion = "6.8.0.0";
    internal const string PropertyChanged = "4.1.0.0";
}
