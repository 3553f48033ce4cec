// Stands in for the maker's i9 library (i9.Telemetry.KeenIO, i9.Telemetry2): error telemetry, an
// outside service. Only the error record's shape is kept; nothing is sent.
namespace i9.Telemetry.KeenIO
{
    public class AppError
    {
        public class Info
        {
            public string OSInfo { get; set; }
            public string NIF { get; set; }
            public string NomeEscola { get; set; }
            public string Type { get; set; }
            public string StackTrace { get; set; }
            public string Data { get; set; }
            public string Source { get; set; }
            public string Target { get; set; }
        }
    }
}

// Imported by the program, nothing used from it.
namespace i9.Telemetry2 { internal static class Placeholder { } }
