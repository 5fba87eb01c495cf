using System;
using System.Collections;
using Zalrotor.LogicAnalyzer.TpiNet;

namespace Zalrotor.LogicAnalyzer
{
	partial class BusScopeAcquisitionData
	{
		/// <summary>
		/// One record per LA channel of the bus scope's acquisition. Records that are adopted are
		/// disposed together with this object.
		/// </summary>
		protected unsafe IBusScopeChannelRecord[] GetChannelRecords(bool adoptRecords)
		{
			CsmBusScopeRunControl* pAFCRunControl = BusScopeService.GetBusScopeRunControl();
			ArrayList records = new ArrayList();

			if (pAFCRunControl != null)
			{
				int count = BusScopeService.GetChannelCount(pAFCRunControl);
				for (int i = 0; i < count; i++)
				{
					BusScopeChannelRecord record = new BusScopeChannelRecord(this, BusScopeService.GetChannel(pAFCRunControl, i));
					if (adoptRecords && m_Orphanage != null)
					{
						m_Orphanage.Add(record);
					}
					records.Add(record);
				}
			}

			return (IBusScopeChannelRecord[])records.ToArray(typeof(IBusScopeChannelRecord));
		}
	}
}
