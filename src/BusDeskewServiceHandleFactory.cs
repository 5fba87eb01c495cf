using System;
using System.Collections;
using System.Collections.Generic;
using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.PlugIn;
using System.Threading;
using System.Runtime.Serialization;
using System.Runtime.Remoting.Contexts;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;
using static Module1;

/// <summary>
/// Creates handles for instances of BusDeskewService
/// </summary>
public partial class BusDeskewServiceHandleFactory
{

}
