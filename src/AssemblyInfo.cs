using System.Reflection;

[assembly: AssemblyTitle("Domain Finder")]
[assembly: AssemblyProduct("Domain Finder")]
[assembly: AssemblyVersion("1.0.0.0")]
