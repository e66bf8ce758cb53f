using System.Runtime.CompilerServices;

// The suite's tests reach the launcher's internal SubComponentManager.
[assembly: InternalsVisibleTo("Tests")]
