using System;

[System.CodeDom.Compiler.GeneratedCode("Nerdbank.GitVersioning.Tasks", "3.9.50.28654")]
[System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
internal static class ThisAssembly
{
    internal const string GitCommitId = "d7f9e2fe40b766d5e859b190f28c5ac90da2eb54";

    internal static readonly DateTime GitCommitDate = new DateTime(639149513240000000L, DateTimeKind.Utc);

    internal static readonly DateTime GitCommitAuthorDate = new DateTime(639149513240000000L, DateTimeKind.Utc);

    internal const string AssemblyVersion = "1.0.0.0";

    internal const string AssemblyFileVersion = "1.0.26.55289";

    internal const string AssemblyInformationalVersion = "1.0.26+d7f9e2fe40";

    internal const string AssemblyName = "Brarovo.Front.Api.VerifonePaymentPlugin";

    internal const string AssemblyTitle = "Brarovo.Front.Api.VerifonePaymentPlugin";

    internal const string RootNamespace = "Brarovo.Front.Api.VerifonePaymentPlugin";

    internal const bool IsPublicRelease = true;

    internal const bool IsPrerelease = false;

    internal const string AssemblyConfiguration = "Release";
}
