// The advanced configuration page imports SybeVik.Services.Testing; its RSS tests and traces run
// through NorraRia's orchestrator (AdminDashboardBase), nothing else of the namespace is used.
namespace SybeVik.Services.Testing
{
}
