using System;
using System.Collections;

using Zalrotor.LogicAnalyzer;
using Zalrotor.LogicAnalyzer.Common;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer
{
    internal partial class MeasurableWindow
    {
        #region ctor
        /// <summary>
        /// Adds the window's display elements to the searchable window: the element set is watched
        /// and one display element is kept per native element, in the set's order.
        /// </summary>
        public unsafe MeasurableWindow(TlaSystem system, CsmDataView* sysDataView)
            : base(sysDataView)
        {
            m_system = system;
            m_pAllDisplayElements = new ArrayList();
            m_elementSet = Module1.CsmDataView_GetElementSet(sysDataView);
            m_elementSetBridge = AddBridgeCell((CafcCell*)m_elementSet);
            SyncToElementSet(0);
        }
        #endregion ctor

        #region SyncToElementSet
        /// <summary>
        /// Makes the list of display elements match the native element set: elements no longer in
        /// the set are removed and disposed, new ones are created, and the list takes the set's
        /// order. Each removal and addition is reported through DisplayElementsChanged.
        /// </summary>
        private unsafe void SyncToElementSet(uint changed)
        {
            if (m_elementSet == null || m_pAllDisplayElements == null)
            {
                return;
            }

            int count = Module1.CcmElementSet_GetCount(m_elementSet);
            Hashtable existing = new Hashtable();
            foreach (object item in m_pAllDisplayElements)
            {
                DisplayElement element = item as DisplayElement;
                if (element != null)
                {
                    existing[(IntPtr)element.GetAfcElement()] = element;
                }
            }

            ArrayList removed = new ArrayList(m_pAllDisplayElements);
            ArrayList added = new ArrayList();
            ArrayList ordered = new ArrayList(count);
            for (int i = 0; i < count; i++)
            {
                CcmElement* pElement = Module1.CcmElementSet_GetAt(m_elementSet, i);
                DisplayElement element = existing[(IntPtr)pElement] as DisplayElement;
                if (element == null)
                {
                    element = CreateDisplayElement(pElement);
                    if (element == null)
                    {
                        continue;
                    }
                    added.Add(element);
                }
                else
                {
                    removed.Remove(element);
                }
                ordered.Add(element);
            }

            m_pAllDisplayElements.Clear();
            m_pAllDisplayElements.AddRange(ordered);

            foreach (object item in removed)
            {
                NetRoot.RaiseEvent(DisplayElementsChanged, this, new CommonCollectionChangedEventArgs(item, false, false));
                DisplayElement element = item as DisplayElement;
                if (element != null)
                {
                    ClearDisplayElement(element);
                }
            }

            foreach (object item in added)
            {
                NetRoot.RaiseEvent(DisplayElementsChanged, this, new CommonCollectionChangedEventArgs(item, true, false));
            }
        }

        /// <summary>
        /// A channel element for a native channel element, a group element for a group one.
        /// </summary>
        private unsafe DisplayElement CreateDisplayElement(CcmElement* pElement)
        {
            if (Module1.CcmElement_GetChannel(pElement) != null)
            {
                return new ChannelElement(pElement, m_system);
            }
            if (Module1.CcmElement_GetGroup(pElement) != null)
            {
                return new ChannelGroupElement(pElement, m_system);
            }
            return null;
        }
        #endregion SyncToElementSet

        #region ClearDisplayElement
        /// <summary>
        /// Releases a display element the window no longer shows.
        /// </summary>
        private void ClearDisplayElement(DisplayElement pItem)
        {
            ((IDisposable)pItem).Dispose();
        }
        #endregion ClearDisplayElement
    }
}
