/*
 * Keeps the native explorer behind m_explorer in step with plug-in and data-window events: the
 * handlers call Module1 functions on that pointer, and a notifier's two subscriptions are added
 * and removed together.
 */
using System;


using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.PlugIn;
using Zalrotor.LogicAnalyzer.TpiNet;

internal partial class NetTlaExplorer
{
    public unsafe void OnDataSourcePlugInsChanged(object sender, SystemCollectionEventArgs e)

    {
        // A change in the data-source plug-ins drops the explorer's plug-in object cache.
        Module1.RemovePlugInObjectCache(m_explorer);
    }
   public unsafe void OnDataSetNotify(object sender, EventArgs e) 
   { 
      // The notifier is closed before UpdateAll runs on the same explorer.
      Module1.CloseNotifier(m_explorer); 
      Module1.UpdateAll(m_explorer);
   }
   public void OnDataWindowInvalid(object sender, EventArgs e) {
       IDataSourceChangeNotifier theNotifier;
       IDataWindowPlugIn theWindow;
       theWindow = sender as IDataWindowPlugIn;
       theNotifier = sender as IDataSourceChangeNotifier;
       // Unsubscribes only when sender implements both interfaces and reports IsValid false.
       if (theNotifier != null && theWindow != null && !theWindow.IsValid) {
           RemoveSubscriptionsToNotifier(theNotifier);
       }
   }
   public void AddSubscriptionsToNotifier(IDataSourceChangeNotifier notifier) {
       if (notifier != null) {
           IDataWindowPlugIn theWindow = notifier as IDataWindowPlugIn;
           // A notifier that is not also an IDataWindowPlugIn gets no subscriptions.
           if (theWindow != null) {
               notifier.DataSourceSetChanged += new EventHandler(OnDataSetNotify);
               theWindow.ValidityChanged += new EventHandler(OnDataWindowInvalid);
           }
       }
   }
   public void RemoveSubscriptionsToNotifier(IDataSourceChangeNotifier notifier) {
       if (notifier != null) {
           IDataWindowPlugIn theWindow = notifier as IDataWindowPlugIn;
           if (theWindow != null) {
               // New delegate instances still remove the earlier ones, since delegate equality
               // compares target and method.
               notifier.DataSourceSetChanged -= new EventHandler(OnDataSetNotify);
               theWindow.ValidityChanged -= new EventHandler(OnDataWindowInvalid);
           }
       }
   }
    protected unsafe CsdTlaExplorer* m_explorer;
}
