using System;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.TpiNet;

internal partial class NetTlaExplorer
{
    /// <summary>
    /// Made by the host's explorer view (ejj). The view is told when the set of data-source
    /// plug-ins changes, and when the data sources of a plug-in data window change.
    /// </summary>
    public unsafe NetTlaExplorer(CsdTlaExplorer* explorer)
    {
        m_explorer = explorer;
        m_dataSourcesChangedHandler = new CollectionChangedHandler(OnDataSourcePlugInsChanged);
        m_dataWindowsChangedHandler = new CollectionChangedHandler(OnDataWindowPlugInsChanged);

        PlugInManager manager = NetRoot.PlugInManagerObject;
        if (manager != null)
        {
            manager.DataSourcePlugInsChanged += m_dataSourcesChangedHandler;
            manager.DataWindowPlugInsChanged += m_dataWindowsChangedHandler;
            IDataWindowPlugIn[] windows = manager.GetDataWindowPlugIns();
            for (int i = 0; i < windows.Length; ++i)
            {
                AddSubscriptionsToNotifier(windows[i] as IDataSourceChangeNotifier);
            }
        }
    }

    /// <summary>
    /// Called before the host's explorer goes away: nothing is delivered to it after this.
    /// </summary>
    public void UnsubscribeFromEvents()
    {
        PlugInManager manager = NetRoot.PlugInManagerObject;
        if (manager != null)
        {
            manager.DataSourcePlugInsChanged -= m_dataSourcesChangedHandler;
            manager.DataWindowPlugInsChanged -= m_dataWindowsChangedHandler;
            IDataWindowPlugIn[] windows = manager.GetDataWindowPlugIns();
            for (int i = 0; i < windows.Length; ++i)
            {
                RemoveSubscriptionsToNotifier(windows[i] as IDataSourceChangeNotifier);
            }
        }
    }

    /// <summary>A data window added later is watched like the ones there at the start.</summary>
    private void OnDataWindowPlugInsChanged(object sender, SystemCollectionEventArgs e)
    {
        IDataSourceChangeNotifier notifier = e.Element as IDataSourceChangeNotifier;
        if (e.IsElementAdded)
        {
            AddSubscriptionsToNotifier(notifier);
        }
        else
        {
            RemoveSubscriptionsToNotifier(notifier);
        }
    }

    private CollectionChangedHandler m_dataSourcesChangedHandler;
    private CollectionChangedHandler m_dataWindowsChangedHandler;
}
