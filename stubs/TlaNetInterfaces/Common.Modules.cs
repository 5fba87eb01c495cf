// Stands in for the SDK assembly: the module types of Zalrotor.LogicAnalyzer.Common that the bridge names.

namespace Zalrotor.LogicAnalyzer.Common
{
    /// <summary>The outcome of a physical module's power-on diagnostics.</summary>
    public enum DiagnosticStatus
    {
        NoDiagnostics,
        Passed,
        Failed,
        CalPrompt,
    }
}
