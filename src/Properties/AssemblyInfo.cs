using System.Reflection;
using System.Runtime.Versioning;
[assembly: System.Reflection.AssemblyCompanyAttribute("Sample Studio")]
[assembly: System.Reflection.AssemblyConfigurationAttribute("")]
[assembly: System.Reflection.AssemblyFileVersionAttribute("0.1.4.0")]
[assembly: System.Reflection.AssemblyInformationalVersionAttribute("0.1.4-")]
[assembly: System.Reflection.AssemblyProductAttribute("DallaZa")]
[assembly: System.Reflection.AssemblyTitleAttribute("DallaZa")]
[assembly: System.Reflection.AssemblyMetadataAttribute("RepositoryUrl", "https://git.example/sample/aibox")]
[assembly: System.Reflection.AssemblyVersionAttribute("0.1.4.0")]
[assembly: System.Runtime.Versioning.TargetFrameworkAttribute(".NETCoreApp,Version=v8.0", FrameworkDisplayName=".NET 8.0")]
