// The tests and the example reach the entry points that the rest of the library would call (XML, factories, contexts).
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Syderex.Tests")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("DashboardExample")]
