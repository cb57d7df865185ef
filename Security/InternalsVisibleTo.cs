// The tests reach the library's internal entries: those that begin behind a licence check, the device
// service's updaters, the cert-hash config and the power utilities.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
