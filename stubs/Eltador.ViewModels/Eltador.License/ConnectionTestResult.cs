// Stand-in for the licence library: a connection test's outcome and message.
namespace Eltador.License;

public record ConnectionTestResult(ConnectionTestState State, string Message);
