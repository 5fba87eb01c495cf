namespace Zalrotor.LogicAnalyzer.Controls { }
