// Stands in for the SDK assembly: types of Zalrotor.LogicAnalyzer.Common that the data windows and the search engine name.
using System;

namespace Zalrotor.LogicAnalyzer.Common
{
    public delegate void CommonCollectionChangedHandler(object sender, CommonCollectionChangedEventArgs e);

    public delegate void SearchCompletedHandler(object sender, EventArgs e);

    public enum GroupEventOperator
    {
    }

    public enum ChannelEventOperator
    {
    }

    public enum TimestampEventOperator
    {
    }

    public enum SearchClauseTestCondition
    {
    }
}
