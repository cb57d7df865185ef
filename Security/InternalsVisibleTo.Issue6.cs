// The device-service tests (issue 6) reach the internal updaters, the cert-hash config and the
// power utilities.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Security.Tests")]
