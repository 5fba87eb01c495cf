using Zalrotor.LogicAnalyzer.TpiNet;

// ReSharper disable once CheckNamespace
internal delegate void UnitTest(TpiTestObject pTestSpec);
