/*
 * Merges the samples of several acquisition sources onto one timeline ordered by timestamp, so a
 * caller can step forward or backward through all of them or jump to a time. AddItem registers
 * each source and returns its index. Each source's timestamps are shifted by the acquisition's
 * correlation offset plus its channel group's offset. Validity and time-offset notifications mark
 * sources stale and set a dirty flag, and public queries first call MakeUsable, which rereads
 * stale sources and totals their sample counts. Stepping keeps one candidate sample per source in
 * shared SampleContext fields; the merge helpers pick the earliest or latest candidate and advance
 * only that source.
 */
using System;
using Zalrotor.LogicAnalyzer.TpiNet;
using Zalrotor.LogicAnalyzer.Common;
using System.Collections;
using System.Runtime.InteropServices;

namespace Zalrotor.LogicAnalyzer.TLAApplication
{
  /// <summary>
  /// Derives from TpiProxyCell, whose IsGarbage flag gates nearly every member. Once it is set,
  /// queries return NoCorrelatorPoint, zero or -1, and the handlers do nothing.
  /// </summary>
  unsafe internal class TlaCorrelator: TpiProxyCell, Zalrotor.LogicAnalyzer.TpiNet.ICorrelator
  {
    // Each source keeps a small cache of looked-up samples.  Entries from
    // NUM_FIXED_CACHED_SAMPLES up to NUM_CACHED_SAMPLES are reused in turn
    // by sample-based and time-based lookups.
    static int NUM_FIXED_CACHED_SAMPLES = 3;
    /// <summary>
    /// With these values, writes rotate through slots 3 to 12, so ten lookups stay cached per
    /// source.
    /// </summary>
    static int NUM_CACHED_SAMPLES = 13;

    /// <summary>
    /// Per-source state kept in m_sourceInfo. An entry's list index is the item number used by
    /// every public query. Entries are never removed one by one, so indexes stay stable until
    /// CleanUp clears the list.
    /// </summary>
    private class SourceInfo
    {
      public SourceInfo()
      {
      }

      /// <summary>
      /// Set to null once the acquisition is reported as garbage; the entry then stays in the list
      /// with zero samples.
      /// </summary>
      public IAcquisitionData acqData;
      /// <summary>
      /// Either Sample or Pod1, because AddItem maps every other value to Pod1.
      /// </summary>
      public DataSetValue dataSet;
      /// <summary>
      /// May be null; when set, its TimeOffset is added to the acquisition's offset.
      /// </summary>
      public IChannelGroup group;
      /// <summary>
      /// Sum of the acquisition's CorrelationTimeOffset and the group's TimeOffset. It is added to
      /// acquisition timestamps and subtracted from shared-timeline times before a lookup. It is
      /// refreshed only when the source has samples.
      /// </summary>
      public decimal timeOffset;
      /// <summary>
      /// Set by the event handlers; MakeUsable calls UpdateSourceInfo for these entries, which
      /// clears it.
      /// </summary>
      public bool isStale;
      /// <summary>
      /// Zero when the acquisition is missing, garbage, invalid or has no summary; every lookup
      /// treats zero as having no samples.
      /// </summary>
      public long numSamples;
      /// <summary>
      /// Allocated on the first UpdateSourceInfo and invalidated on every later refresh. Lookups
      /// scan from slot 1 upward, while writes land between NUM_FIXED_CACHED_SAMPLES and the last
      /// slot.
      /// </summary>
      public SampleInfo[] sampleCache;
      /// <summary>
      /// Next slot to write; starts at NUM_FIXED_CACHED_SAMPLES and wraps back to it after the last
      /// slot.
      /// </summary>
      public int cacheIndex;
      /// <summary>
      /// A sample-based lookup advances cacheIndex only when this was timestamp-based. A run of
      /// sample-based lookups therefore keeps overwriting one slot, while each timestamp-based
      /// lookup takes a new one.
      /// </summary>
      public AccessType lastAccessType;
    }

    // What should we preserve in the cache, the time-based values or
    // the sample-based values?
    enum AccessType {
        SAMPLE_BASED_ACCESS,
        TIMESTAMP_BASED_ACCESS
    }

    // State information for computing the next or the prior ICorrelatorPoint
    // to a given sample (relative to a newly identified sample)
    struct SampleContext
    {
      /// <summary>
      /// Cleared whenever sources or offsets change; when false, NextSample and PriorSample rebuild
      /// the candidates instead of continuing the merge.
      /// </summary>
      public bool valid;    // is the context valid?
      public long sampleNumber; // the sample to reference to when getting the
                                // next/prior sample
      public IAcquisitionData acqData;  // check this since it's possible that sample
                                  // in another device might be the same but not
                                  // represent the same place in time.
      public SampleInfo[] sampleInfo;   // per-source sample information
    }

    // Local timestamp and sample information we access
    struct SampleInfo
    {
      /// <summary>
      /// False when the slot or candidate holds no sample: out of range, no match in time, or not
      /// yet filled.
      /// </summary>
      public bool valid;
      public long sampleNumber;
      /// <summary>
      /// Already on the shared timeline, so it includes the source's timeOffset.
      /// </summary>
      public decimal timestamp;
    }

    /// <summary>
    /// Set by the event handlers and AddItem's callers' notifications; cleared by MakeUsable after
    /// it refreshes stale sources.
    /// </summary>
    private bool    m_isDirty;                          // Is source summary information dirty?
    private ArrayList   m_sourceInfo;                       // source info list
    private EventHandler m_pValidityChangedEventDelegate;    // Event handler to watch validity Changed
    private Zalrotor.LogicAnalyzer.Common.ObjectEventHandler    m_pTimeOffsetChangedEventDelegate;
        // Event handler to watch time offset Changed
    private long m_numSequences = 0;                    // The number of sequences in the set of acquisitions
    /// <summary>
    /// Used by EndPoint and PriorSample; holds the last returned sample and each source's candidate
    /// going backward.
    /// </summary>
    private SampleContext m_priorSampleContext; // various state for ItemPrior/NextSample
    /// <summary>
    /// Forward counterpart, used by BeginPoint and NextSample.
    /// </summary>
    private SampleContext m_nextSampleContext;
    /// <summary>
    /// Scratch context for AtOrAfterTime and AtOrBeforeTime, so a time lookup leaves the two
    /// stepping contexts untouched.
    /// </summary>
    private SampleContext m_tempSampleContext;  //  state for AtOrBeforeTime/AtOrAfterTime

    /// <summary>
    /// The sample contexts keep null arrays until the first AddItem sizes them. Queries cannot
    /// reach them earlier, because MakeUsable rejects every query while no source is registered.
    /// </summary>
    public TlaCorrelator()
    {
      m_isDirty = false;
      m_pValidityChangedEventDelegate = null;
      m_pTimeOffsetChangedEventDelegate = null;
      m_numSequences = 0;
      m_sourceInfo = null;

      bool initialized = false;

      try
      {
        m_sourceInfo = new ArrayList();
        m_pValidityChangedEventDelegate = new EventHandler(this.OnValidityChanged);
          // Event handler to watch validity Changed
        m_pTimeOffsetChangedEventDelegate = new Zalrotor.LogicAnalyzer.Common.ObjectEventHandler(this.OnTimeOffsetChanged);
          // Event handler to watch time offset Changed
        initialized = true;
      }
      finally
      {
        // If creating the list or a delegate throws, the base is disposed before the exception
        // leaves the constructor.
        if(initialized == false)
        {
          base.Dispose(true);
        }
      }
    }

/// <summary>
/// Cleans up the managed objects, called by Dispose
/// </summary>
    private void CleanUpManaged()
    {
    	//This function performs all the cleanup on the managed objects
      CleanUp();
    }

    /// <summary>
    /// Handler for an acquisition's ValidityChanged. It first blanks every entry whose acquisition
    /// has become garbage, whichever acquisition raised the event, then marks the sender's own
    /// entries stale. Subscribers are told through SequencingChanged only when some entry changed.
    /// </summary>
    public virtual void OnValidityChanged(object sender, System.EventArgs e)
    {
        if(!this.IsGarbage)
        { // Check and remove any garbage
          TlaCorrelator.SourceInfo pInfo = null;
          int sourceCount = 0;
          int index = 0;
          bool notifyNow = false;

          sourceCount = m_sourceInfo.Count;
          for(index=0;index<sourceCount;++index)
          {
            pInfo = this.SourceInfoPtr(index);
            if(pInfo != null)
            {
              IAcquisitionData pAcqData = pInfo.acqData;
              if(pAcqData != null && pAcqData.IsGarbage)
              {
                // Blank the element
                pInfo.acqData = null;
                if(pInfo.group != null)
                {
                  // Detached here because the blanked entry drops its group, and CleanUp only
                  // visits the groups of live entries.
                  pInfo.group.TimeOffsetChanged -= m_pTimeOffsetChangedEventDelegate;
                }
                pInfo.group = null;
                pInfo.isStale = true;
                // Zero samples take this source out of every lookup; since acqData is now null, a
                // later reread keeps it at zero.
                pInfo.numSamples = 0;

                m_isDirty = true;
                notifyNow = true;
              }
            }
          }

          // Now check the object passed in.
          IAcquisitionData srcObj = (sender as IAcquisitionData);
          if(srcObj != null)
          {
            sourceCount = m_sourceInfo.Count;
            for(index=0;index<sourceCount;++index)
            {
              pInfo = this.SourceInfoPtr(index);
              if(pInfo != null)
              {
                IAcquisitionData pAcqData = pInfo.acqData;
                // One acquisition may sit in several entries with different data sets or groups,
                // so every matching entry is marked.
                if(pAcqData != null && pAcqData == srcObj)
                {
                  // set it stale
                  pInfo.isStale = true;
                  pInfo.numSamples = 0;

                  m_isDirty = true;
                  notifyNow = true;
                }
              }
            }
          }

          if(notifyNow == true)
          {
            // Raised once per notification, after all entries have been updated.
            NetRoot.RaiseEvent(this._SequencingChanged, this, new Common.ObjectEventArgs(this));
          }
        }
      }

      /// <summary>
      /// Handler for TimeOffsetChanged from either an acquisition or a channel group. Matching
      /// entries are marked stale rather than cleared, so MakeUsable rereads both their sample
      /// count and their combined offset.
      /// </summary>
      public virtual void OnTimeOffsetChanged(object sender, Common.ObjectEventArgs e)
      {
        if(!this.IsGarbage && e != null)
        {
          TlaCorrelator.SourceInfo pInfo = null;
          int sourceCount = 0;
          int index = 0;

          // e.Source decides what matches: an acquisition matches entries holding it, and a group
          // matches entries using it. Any other source is ignored.
          IChannelGroup pChannelGroup = (e.Source as IChannelGroup);
          IAcquisitionData pAcqData = (e.Source as IAcquisitionData);

          // only process the parameters that we are expecting.
          if((pChannelGroup != null) ||
             (pAcqData != null))
          {
            bool notifyNow = false;

            sourceCount = m_sourceInfo.Count;
            for(index=0;index<sourceCount;++index)
            {
              pInfo = this.SourceInfoPtr(index);
              if(pInfo != null)
              {
                IAcquisitionData acqPtr = pInfo.acqData;
                // Blanked or garbage entries are skipped; OnValidityChanged deals with those.
                if(acqPtr != null && acqPtr.IsGarbage == false)
                {
                  if(pInfo.acqData == pAcqData || (pChannelGroup != null && pInfo.group == pChannelGroup))
                  {
                    // set it to stale and reread
                    pInfo.isStale = true;
                    m_isDirty = true;
                    notifyNow = true;
                  }
                }
              }
            }

            if(notifyNow == true)
            {
              NetRoot.RaiseEvent(this._SequencingChanged, this, new Common.ObjectEventArgs(this));
            }
          }
        }
      }

      /// <summary>
      /// Registers an acquisition source, data set and optional channel group, and returns the item
      /// index used by the query methods. It returns -1 when the correlator, the data source or its
      /// acquisition is garbage or missing. Asking again for the same triple returns the existing
      /// index without adding anything.
      /// </summary>
      public virtual int AddItem(IStandardDataSource dataSource, Zalrotor.LogicAnalyzer.Common.DataSetValue dataSet, Zalrotor.LogicAnalyzer.Common.IChannelGroup group)
      {
        if(!this.IsGarbage)
        {
          IAcquisitionData pAcqData = null;
          TlaCorrelator.SourceInfo pInfo = null;
          TlaCorrelator.SourceInfo pCurInfo = null;
          int sourceCount = 0;
          int index = 0;
          bool insertSourceCallbacks = true;
          bool insertChannelGroupCallbacks = group != null;


          if(dataSource != null && (((IValidity)dataSource).IsGarbage) == false)
          {
            pAcqData = dataSource.GetAcquisitionDataObject();
            if(pAcqData != null && (((IValidity)pAcqData).IsGarbage) == false)
            {
              // Only two data sets stay apart. Two calls that differ only in non-Sample data sets
              // therefore map to one entry.
              if (dataSet != Zalrotor.LogicAnalyzer.Common.DataSetValue.Sample)
              {
                dataSet =Zalrotor.LogicAnalyzer.Common.DataSetValue.Pod1;
              }

              sourceCount = m_sourceInfo.Count;
              // The scan also notes whether this acquisition or group is already subscribed
              // through another entry. This way each handler is attached once per object, however
              // many entries share it.
              for (index=0; index < sourceCount; ++index)
              { // scan for existing entry
                pInfo = this.SourceInfoPtr(index);
                IAcquisitionData pAcqData2 = pInfo.acqData;
                if(pAcqData2 == pAcqData)
                {
                  insertSourceCallbacks = false;
                }
                IChannelGroup pCG = pInfo.group;
                if(pCG == group)
                {
                  insertChannelGroupCallbacks = false;
                }


                if(pAcqData2 == pAcqData &&
                   pInfo.dataSet == dataSet &&
                   pCG == group)
                {
                  return index;
                }
              }

              pCurInfo = new TlaCorrelator.SourceInfo();
              m_sourceInfo.Add(pCurInfo);
              pCurInfo.acqData = pAcqData;
              pCurInfo.dataSet = dataSet;
              pCurInfo.group = group;
              // The new entry's index equals the old count; this reads its sample count and offset
              // before anything queries it.
              this.UpdateSourceInfo(sourceCount);

              // Mark our composit caches as invalid
              m_priorSampleContext.valid = false;
              m_nextSampleContext.valid = false;
              m_tempSampleContext.valid = false;

              // Grow our composite sample cache
              m_priorSampleContext.sampleInfo = new SampleInfo[sourceCount+1];
              m_nextSampleContext.sampleInfo = new SampleInfo[sourceCount+1];
              m_tempSampleContext.sampleInfo = new SampleInfo[sourceCount+1];

              // Update our total sequence count
              m_numSequences = pCurInfo.numSamples + m_numSequences;

              // Watch for validity notifications
              if(insertSourceCallbacks)
              {
                pAcqData.ValidityChanged += m_pValidityChangedEventDelegate;
                pAcqData.TimeOffsetChanged += m_pTimeOffsetChangedEventDelegate;
              }

              if(insertChannelGroupCallbacks)
              {
                // Watch for channel group time offsets
                group.TimeOffsetChanged += m_pTimeOffsetChangedEventDelegate;
              }

              return sourceCount;
            }
          }
        }

        return -1;
      }

      /// <summary>
      /// Counts the samples of all sources together, so sources of 100 and 50 samples give 150.
      /// Returns 0 when nothing is registered.
      /// </summary>
      public virtual long NumberOfPoints()
      {
        if(!this.MakeUsable())
        {
          return 0;
        }

        return m_numSequences;
      }

      /// <summary>
      /// ItemSample performs the item and usability checks.
      /// </summary>
      public virtual CorrelatorPoint ItemBeginPoint(int item)
      {

        return ItemSample(item, 0);
      }

      /// <summary>
      /// The checks run first here because the last index depends on numSamples. A source with zero
      /// samples asks for sample -1 and gets NoCorrelatorPoint.
      /// </summary>
      public virtual CorrelatorPoint ItemEndPoint(int item)
      {
        if(this.ValidItem(item) && this.MakeUsable())
        {
          return ItemSample(item, SourceInfoPtr(item).numSamples-1);
        }

        return CorrelatorPoint.NoCorrelatorPoint;
      }

      /// <summary>
      /// Starts a forward walk by loading sample 0 of every source as candidates and returning the
      /// earliest. The winner is advanced in m_nextSampleContext, so a NextSample for the returned
      /// point continues from these candidates without rebuilding.
      /// </summary>
      public virtual CorrelatorPoint BeginPoint()
      {
        int i, count;

        if(!this.MakeUsable())
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        // Clear out next point
        m_nextSampleContext.valid = false;

        count = m_sourceInfo.Count;
        for (i = 0; i < count; ++i)
        { // Start each source at its first sample
          // A source with no samples gets an invalid candidate and takes no part.
          this.GetSampleInfo(i, 0, ref m_nextSampleContext.sampleInfo[i]);
        }

        return this.GetNextSampleFromContext(ref m_nextSampleContext);
      }

      /// <summary>
      /// Mirror of BeginPoint. It loads each source's last sample and returns the latest, leaving
      /// m_priorSampleContext ready for PriorSample.
      /// </summary>
      public virtual CorrelatorPoint EndPoint()
      {
        int i, count;

        if (!MakeUsable())
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        // Clear out prior point
        m_priorSampleContext.valid = false;

        count = m_sourceInfo.Count;
        for (i = 0; i < count; ++i)
        { // Start each source at its last sample
          var pSourceInfo = SourceInfoPtr(i);
          long numSample = pSourceInfo.numSamples;
          GetSampleInfo(i, numSample-1, ref m_priorSampleContext.sampleInfo[i]);
        }

        return GetPriorSampleFromContext(ref m_priorSampleContext);
      }

      /// <summary>
      /// Looks up one sample of one source; sample must lie in 0 to numSamples-1. The returned
      /// timestamp includes the source's time offset.
      /// </summary>
      public virtual CorrelatorPoint ItemSample(int item, long sample)
      {
        if (!this.ValidItem(item))
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        if (!MakeUsable())
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        CorrelatorPoint point;
        TlaCorrelator.SourceInfo pSourceInfo = SourceInfoPtr(item);

        // Also rejects every request for a source with zero samples, such as a blanked one.
        if(sample >= 0 && sample < pSourceInfo.numSamples)
        {
          // Found it!
          TlaCorrelator.SampleInfo sampleInfo = new TlaCorrelator.SampleInfo();

          // Get sample info
          GetSampleInfo(item, sample, ref sampleInfo);
          if(!sampleInfo.valid)
          {
            return CorrelatorPoint.NoCorrelatorPoint;
          }

          // Build match point
          point = new CorrelatorPoint(item, sample, sampleInfo.timestamp);

          return point;
        }

        return CorrelatorPoint.NoCorrelatorPoint;
      }

      /// <summary>
      /// Finds this source's first sample whose shifted timestamp is at or after time. For example,
      /// with offset 2 and samples at acquisition times 4 and 6, time 7 searches from 5 and yields
      /// the sample at 6, reported as 8.
      /// </summary>
      public virtual CorrelatorPoint ItemAtOrAfterTime(int item, decimal time)
      {
        if(!ValidItem(item))
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        if(!MakeUsable())
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        CorrelatorPoint point;
        TlaCorrelator.SampleInfo sampleInfo;
        sampleInfo = new TlaCorrelator.SampleInfo();

        this.GetNextSampleInfo(item, time, ref sampleInfo);
        if(!sampleInfo.valid)
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        // Build match point
        point = new CorrelatorPoint(item, sampleInfo.sampleNumber, sampleInfo.timestamp);

        return point;
      }

      /// <summary>
      /// Same as ItemAtOrAfterTime, but finds the last sample at or before time.
      /// </summary>
      public virtual CorrelatorPoint ItemAtOrBeforeTime(int item, decimal time)
      {
        if(!ValidItem(item))
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        if(!MakeUsable())
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        CorrelatorPoint point;
        TlaCorrelator.SampleInfo sampleInfo;
        sampleInfo = new TlaCorrelator.SampleInfo();

        this.GetPriorSampleInfo(item, time, ref sampleInfo);
        if(!sampleInfo.valid)
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        // Build match point
        point = new CorrelatorPoint(item, sampleInfo.sampleNumber, sampleInfo.timestamp);

        return point;
      }

      /// <summary>
      /// Finds the earliest point on the merged timeline at or after time. A source with a sample
      /// exactly at time wins at once, lowest index first. Otherwise every source's first later
      /// sample is loaded into m_tempSampleContext, and the earliest of them is returned.
      /// </summary>
      public virtual CorrelatorPoint AtOrAfterTime(decimal time)
      {
        if(!MakeUsable())
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        // The best consolidateable time in the list will do
        int index, count;

        // need it, as not everything does next-sample at a time
        bool needItemAtOrAfter = false;

        // If everyone had this point then we have our "next sample"
        m_tempSampleContext.valid = false;

        CorrelatorPoint point;
        TlaCorrelator.SampleInfo sampleInfo;
        sampleInfo = new TlaCorrelator.SampleInfo();

        count = m_sourceInfo.Count;
        for (index = 0; index < count; ++ index)
        {
          // The result is stored back into the context so that GetNextSampleFromContext can
          // compare all sources afterwards.
          sampleInfo = m_tempSampleContext.sampleInfo[index];
          GetNextSampleInfo(index, time, ref sampleInfo);
          m_tempSampleContext.sampleInfo[index] = sampleInfo;
          if(sampleInfo.valid)
          {
            // If they all agree then we have a full point
            if(sampleInfo.timestamp == time)
            {
              // Example: at time 10, with next samples at 10 and 12, source 0 is returned here. At
              // time 11, with source 0 next at 13 and source 1 at 12, nothing matches exactly, so
              // the context picks source 1 at 12.
              point = new CorrelatorPoint(index, sampleInfo.sampleNumber, time);

              return point;
            }
            else
            {
              needItemAtOrAfter = true;
            }
          }
        }

        if(needItemAtOrAfter)
        {
          return GetNextSampleFromContext(ref m_tempSampleContext);
        }

        // Reached only when no source has any sample at or after time.
        return CorrelatorPoint.NoCorrelatorPoint;
      }

      /// <summary>
      /// Mirror of AtOrAfterTime for the latest point at or before time, using GetPriorSampleInfo
      /// and GetPriorSampleFromContext.
      /// </summary>
      public virtual CorrelatorPoint AtOrBeforeTime(decimal time)
      {
        if(!MakeUsable())
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        // The best consolidateable time in the list will do
        int index, count;

        // need it, as not everything does next-sample at a time
        bool needItemAtOrBefore = false;

        // If everyone had this point then we have our "next sample"
        m_tempSampleContext.valid = false;

        CorrelatorPoint point;
        TlaCorrelator.SampleInfo sampleInfo;
        sampleInfo = new TlaCorrelator.SampleInfo();

        count = m_sourceInfo.Count;
        // From the highest index down: of several sources at the time, the one stepping backwards
        // meets first is returned.
        for (index = count - 1; index >= 0; -- index)
        {
          sampleInfo = m_tempSampleContext.sampleInfo[index];
          GetPriorSampleInfo(index, time, ref sampleInfo);
          m_tempSampleContext.sampleInfo[index] = sampleInfo;
          if(sampleInfo.valid)
          {
            // Both item's go that far
            if(sampleInfo.timestamp == time)
            {
              point = new CorrelatorPoint(index, sampleInfo.sampleNumber, time);

              return point;
            }
            else
            {
              needItemAtOrBefore = true;
            }
          }
        }

        if (needItemAtOrBefore)
        {
          return GetPriorSampleFromContext(ref m_tempSampleContext);
        }

        return CorrelatorPoint.NoCorrelatorPoint;
      }

      /// <summary>
      /// Steps within one source only; past either end, ItemSample returns NoCorrelatorPoint.
      /// </summary>
      public virtual CorrelatorPoint ItemNextSample(int item, long sample)
      {
        return ItemSample(item, sample+1);
      }

      public virtual CorrelatorPoint ItemPriorSample(int item, long sample)
      {
        return ItemSample(item, sample-1);
      }

      /// <summary>
      /// Returns the point that follows (item, sample) on the merged timeline. If the forward
      /// context last returned this sample number of this acquisition, the stored candidates are
      /// reused. Otherwise they are rebuilt around the sample's timestamp.
      /// </summary>
      public virtual CorrelatorPoint NextSample(int item, long sample)
      {
        if(!ValidItem(item))
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        if(!MakeUsable())
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        int i, count;
        decimal timestamp;

        IAcquisitionData acqData = SourceInfoPtr(item).acqData;
        if (acqData == null)
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        TlaCorrelator.SampleInfo sampleInfo;
        sampleInfo = new TlaCorrelator.SampleInfo();

        // The context is matched on sample number and acquisition, not on item index.
        if (!m_nextSampleContext.valid
          || m_nextSampleContext.sampleNumber != sample
          || m_nextSampleContext.acqData != acqData
          )
        {
          // My last timestamp
          m_nextSampleContext.valid = false;

          GetSampleInfo(item, sample, ref sampleInfo);
          if(!sampleInfo.valid)
          {
            return CorrelatorPoint.NoCorrelatorPoint;
          }
          timestamp = sampleInfo.timestamp;

          count = m_sourceInfo.Count;
          for (i = 0; i < count; ++i)
          {
            sampleInfo = m_nextSampleContext.sampleInfo[i];
            if (i == item)
            { // That's me
              // This source's own candidate is simply its next sample.
              GetSampleInfo(i, sample + 1, ref sampleInfo);
            }
            else
            {
              // The other sources start at their first sample at or after this timestamp. The
              // forward merge breaks ties toward the lower index, so a lower-indexed source with a
              // sample exactly at this time has already been visited and is stepped past it. A
              // higher-indexed one at the same time comes next.
              GetNextSampleInfo(i, timestamp, ref sampleInfo);
              if (i < item && sampleInfo.valid && sampleInfo.timestamp == timestamp)
              { // Cover for me if there was a prior point at this time
                // Example: sources 0, 1 and 2 each have a sample at time 5, numbered 7, 3 and 9.
                // NextSample(1, 3) loads source 0 sample 8, source 1 sample 4 and source 2 sample
                // 9. If samples 8 and 4 fall after time 5, source 2 sample 9 is returned next.
                GetSampleInfo(i, sampleInfo.sampleNumber + 1, ref sampleInfo);
              }
            }
            m_nextSampleContext.sampleInfo[i] = sampleInfo;
          }
        }

        return GetNextSampleFromContext(ref m_nextSampleContext);
      }

      /// <summary>
      /// Mirror of NextSample, moving backward through m_priorSampleContext.
      /// </summary>
      public virtual CorrelatorPoint PriorSample(int item, long sample)
      {
        if(!ValidItem(item))
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        if(!MakeUsable())
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        int i, count;
        decimal timestamp;

        IAcquisitionData acqData = SourceInfoPtr(item).acqData;
        if (acqData == null)
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        TlaCorrelator.SampleInfo sampleInfo;
        sampleInfo = new TlaCorrelator.SampleInfo();

        if (!m_priorSampleContext.valid
          || m_priorSampleContext.sampleNumber != sample
          || m_priorSampleContext.acqData != acqData
          )
        {
          // My last timestamp
          m_priorSampleContext.valid = false;

          GetSampleInfo(item, sample, ref sampleInfo);
          if(!sampleInfo.valid)
          {
            return CorrelatorPoint.NoCorrelatorPoint;
          }
          timestamp = sampleInfo.timestamp;

          count = m_sourceInfo.Count;
          for (i = 0; i < count; ++i)
          {
            sampleInfo = m_priorSampleContext.sampleInfo[i];
            if (i == item)
            { // That's me
              GetSampleInfo(i, sample - 1 , ref sampleInfo);
            }
            else
            {
              // The backward merge breaks ties toward the higher index. Here it is the
              // higher-indexed sources with a sample exactly at this time that were already
              // visited and are stepped back one.
              GetPriorSampleInfo(i, timestamp, ref sampleInfo);
              if (i > item && sampleInfo.valid && sampleInfo.timestamp == timestamp)
              { // Cover for me if there was a prior point at this time
                GetSampleInfo(i, sampleInfo.sampleNumber - 1, ref sampleInfo);
              }
            }
            m_priorSampleContext.sampleInfo[i] = sampleInfo;
          }
        }

        return GetPriorSampleFromContext(ref m_priorSampleContext);
      }

      /// <summary>
      /// Backing delegate for SequencingChanged; the handlers raise it when a source is marked
      /// stale or blanked.
      /// </summary>
      ObjectEventHandler _SequencingChanged;

      public virtual event ObjectEventHandler SequencingChanged
      {
        add {
          this._SequencingChanged = (ObjectEventHandler) Delegate.Combine(this._SequencingChanged, value);
        }

        remove {
          this._SequencingChanged = (ObjectEventHandler) Delegate.Remove(this._SequencingChanged, value);
        }
      }

      /// <summary>
      /// Does nothing for this correlator.
      /// </summary>
      public override unsafe void Update(CnetmAfcBridgeCell* bridgeCell)
      {
      }

      /// <summary>
      /// Detaches every handler this correlator attached, forgets all sources and drops the context
      /// arrays. MakeUsable then refuses every query until a source is added. Does nothing once the
      /// object is garbage.
      /// </summary>
      public void CleanUp()
      {
        if (!IsGarbage)
        {
          m_isDirty = false;
          m_numSequences = 0;

          TlaCorrelator.SourceInfo pInfo = null;
          ArrayList acqDataList = new ArrayList();
          ArrayList groupList = new ArrayList();

          int index, count;
          count = m_sourceInfo.Count;
          for (index = 0; index < count; ++index)
          {
            pInfo = SourceInfoPtr(index);
            if (pInfo != null)
            {
              IAcquisitionData pAcqData = pInfo.acqData;
              // Entries blanked for garbage are skipped; their group handler was removed when they
              // were blanked.
              if (pAcqData != null && pAcqData.IsGarbage == false)
              {
                // It may be a few times in the collection...
                if (acqDataList.Contains(pInfo.acqData) == false)
                {
                  acqDataList.Add(pInfo.acqData);
                }

                IChannelGroup pCG = pInfo.group;
                if (pCG != null && groupList.Contains(pCG) == false)
                {
                  groupList.Add(pInfo.group);
                }
              }
            }
          }

          for (index = 0, count = acqDataList.Count; index < count; ++ index)
          {
            // Clear the callbacks
            IAcquisitionData pAcqData = acqDataList[index] as IAcquisitionData;
            if (pAcqData != null)
            {
              pAcqData.ValidityChanged -=
                                   m_pValidityChangedEventDelegate;
              pAcqData.TimeOffsetChanged -=
                               m_pTimeOffsetChangedEventDelegate;
            }
          }
          acqDataList.Clear();


          for (index = 0, count = groupList.Count; index < count; ++ index)
          {
            // Clear the callbacks
            var pCG = groupList[index] as IChannelGroup;
            if (pCG != null)
            {
              pCG.TimeOffsetChanged -= m_pTimeOffsetChangedEventDelegate;
            }
          }
          groupList.Clear();

          // Set the callbacks null
          m_pValidityChangedEventDelegate = null;
          m_pTimeOffsetChangedEventDelegate = null;

          // Clear all record of source info
          m_sourceInfo.Clear();

          // Invalidate composit caches
          m_priorSampleContext.valid = false;
          m_nextSampleContext.valid = false;
          m_tempSampleContext.valid = false;

          // Drop references
          m_priorSampleContext.acqData = null;
          m_nextSampleContext.acqData = null;
          m_tempSampleContext.acqData = null;

          m_priorSampleContext.sampleInfo = null;
          m_nextSampleContext.sampleInfo = null;
          m_tempSampleContext.sampleInfo = null;
        }
      }

      /// <summary>
      /// Gate called before queries; returns false when garbage or when no source is registered.
      /// When m_isDirty is set, it rereads stale entries, recomputes the total and invalidates the
      /// three contexts.
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      private bool MakeUsable()
      {
        if (IsGarbage)
        {
          return false;
        }

        int index, count;
        TlaCorrelator.SourceInfo pInfo;

        count = m_sourceInfo.Count;
        if (count <= 0)
        {
          return false;
        }

        // Clear previous sequences
        if (m_isDirty)
        {
          m_numSequences = 0;

          for (index = 0; index < count; ++ index)
          {
            pInfo = this.SourceInfoPtr(index);
            if (pInfo.isStale)
            {
              this.UpdateSourceInfo(index);
            }
            // The total is rebuilt from every entry, stale or not, so a source whose count dropped
            // to zero no longer counts.
            m_numSequences = pInfo.numSamples + m_numSequences;
          }

          // The composite caches hold the old timestamps and sample numbers
          m_priorSampleContext.valid = false;
          m_nextSampleContext.valid = false;
          m_tempSampleContext.valid = false;

          m_isDirty = false;
        }

        return(true);
      }

      /// <summary>
      /// No range check here; callers go through ValidItem or loop below m_sourceInfo.Count.
      /// </summary>
      private TlaCorrelator.SourceInfo SourceInfoPtr(int source)
      {
        return(m_sourceInfo[source] as TlaCorrelator.SourceInfo);
      }

      /// <summary>
      /// Rereads one entry from its acquisition. It resets the sample cache, takes the sample count
      /// from the timebase summary for the entry's data set and recomputes the time offset. The
      /// offset is read only when there are samples, so an empty entry keeps its previous, unused
      /// offset.
      /// </summary>
      private void UpdateSourceInfo(int source)
      {
        TlaCorrelator.SourceInfo pInfo = this.SourceInfoPtr(source);
        if (pInfo.sampleCache == null)
        {
          // The cache is allocated once and reused from then on.
          pInfo.sampleCache = new SampleInfo[NUM_CACHED_SAMPLES];
        }

        int i;
        for (i = 0; i < NUM_CACHED_SAMPLES; ++ i)
        {
          pInfo.sampleCache[i].valid = false;
        }
        // Starting as timestamp-based makes the first sample-based lookup move cacheIndex on after
        // writing.
        pInfo.cacheIndex = NUM_FIXED_CACHED_SAMPLES;
        pInfo.lastAccessType = AccessType.TIMESTAMP_BASED_ACCESS;


        AcquisitionSummary sum = null;
        decimal offset;
        long lastSampleNum;

        IAcquisitionData pAcqData = pInfo.acqData;
        if(pAcqData != null && pAcqData.IsGarbage == false && pAcqData.IsValid)
        {
          sum = pAcqData.TimebaseSummary(pInfo.dataSet);
          if(sum != null)
          {
            lastSampleNum = sum.NumberOfSamples;
          }
          else
          {
            lastSampleNum = 0;
          }
        }
        else
        {
          // No point can be determined.
          lastSampleNum = 0;
        }

        pInfo.numSamples = lastSampleNum;

        if (lastSampleNum > 0)
        {
          // get the composite offset of this source
          decimal localOffset = pAcqData.CorrelationTimeOffset;
          offset = localOffset;
          IChannelGroup channelGroup = pInfo.group;
          if (null != channelGroup)
          {
            decimal cgOffset = channelGroup.TimeOffset;
            // For example, an acquisition offset of 1.5 and a group offset of -0.5 give 1.0.
            offset = localOffset + cgOffset;
          }
          pInfo.timeOffset = offset;
        }
        pInfo.isStale = false;
      }

      /// <summary>
      /// True for any index inside the current list, including entries blanked for garbage, which
      /// then simply yield no samples.
      /// </summary>
      [return: MarshalAs(UnmanagedType.U1)]
      private bool ValidItem(int itemHandle)
      {
        if(!this.IsGarbage)
        {
          ArrayList items = m_sourceInfo;
          if(items != null && 0 <= itemHandle && itemHandle < items.Count)
          {
            return true;
          }
        }
        return false;
      }

      /// <summary>
      /// Fills sampleInfo with the shifted timestamp of one sample. It leaves it invalid when the
      /// source is blanked or empty, or the number is out of range. A cache hit returns the stored
      /// entry without calling the acquisition.
      /// </summary>
      private void GetSampleInfo(int source, long sampleNumber, ref TlaCorrelator.SampleInfo sampleInfo)
      {
        // Cleared first so that every early exit reports no sample.
        sampleInfo.valid = false;

        TlaCorrelator.SourceInfo pInfo = SourceInfoPtr(source);
        if(pInfo != null)
        {
          IAcquisitionData pAcqData = pInfo.acqData;
          if(pAcqData != null)
          {
            long numSamples = pInfo.numSamples;
            if(numSamples > 0 && (sampleNumber >= 0 && sampleNumber < numSamples))
            {
              {
                int n;
                for (n = 1; n < NUM_CACHED_SAMPLES;
                 ++n)
                {
                  if(pInfo.sampleCache[n].valid
                     && pInfo.sampleCache[n].sampleNumber == sampleNumber)
                  {
                    sampleInfo = pInfo.sampleCache[n];
                    return;
                  }
                }
              }

              // Shift the acquisition's timestamp onto the correlated
              // timeline by this source's time offset.
              decimal timestamp = pAcqData.GetTimestamp(sampleNumber, pInfo.dataSet)
                + pInfo.timeOffset;
              sampleInfo.valid = true;
              sampleInfo.sampleNumber = sampleNumber;
              sampleInfo.timestamp = timestamp;

              // Consecutive sample-based lookups share one slot; only the first after a
              // timestamp-based lookup moves cacheIndex on. For example, with cacheIndex 5 after a
              // time lookup, lookups for samples 10, 11 and 12 write slots 5, 6 and 6, so only 10
              // and 12 stay cached.
              pInfo.sampleCache[pInfo.cacheIndex] = sampleInfo;
              if (pInfo.lastAccessType ==
                  AccessType.TIMESTAMP_BASED_ACCESS)
              {
                  pInfo.cacheIndex = pInfo.cacheIndex + 1;
                  if (pInfo.cacheIndex >= NUM_CACHED_SAMPLES)
                  {
                      pInfo.cacheIndex = NUM_FIXED_CACHED_SAMPLES;
                  }
                  pInfo.lastAccessType = AccessType.SAMPLE_BASED_ACCESS;
              }
            }
          }
        }
      }

      /// <summary>
      /// Finds this source's first sample at or after a shared-timeline time. For example, with
      /// offset 3, a request for time 10 searches from 7, and a sample found at 8 is reported at
      /// 11. A negative sample number from the acquisition means there is none.
      /// </summary>
      private void GetNextSampleInfo(int source, decimal timestamp, ref TlaCorrelator.SampleInfo sampleInfo)
      {
        sampleInfo.valid = false;

        TlaCorrelator.SourceInfo pInfo = SourceInfoPtr(source);
        if(pInfo != null)
        {
          IAcquisitionData pAcqData = pInfo.acqData;
          if(pAcqData != null)
          {
            if(pInfo.numSamples > 0)
            {
              {
                int n;
                for (n = 1; n < NUM_CACHED_SAMPLES;
                      ++n)
                {
                  // A cached entry matches only on an exactly equal timestamp. Such an entry is a
                  // sample at that very time, so it answers both at-or-after and at-or-before
                  // requests.
                  if(pInfo.sampleCache[n].valid
                     && pInfo.sampleCache[n].timestamp ==  timestamp)
                  {
                    sampleInfo = pInfo.sampleCache[n];
                    return;
                  }
                }
              }

              decimal offsetSample = 0;

              // Look the time up in the acquisition's own time base, then
              // shift the result back onto the correlated timeline.
              Zalrotor.LogicAnalyzer.Common.DataSetValue dataSet = pInfo.dataSet;
              decimal offset = pInfo.timeOffset;
              decimal offsetTimestamp = timestamp - offset;
              long offsetSampleNum = pAcqData.GetSampleOnOrAfter(
                                     offsetTimestamp, dataSet, ref offsetSample);

              // Negative means the acquisition has no sample on that side of the time.
              if(offsetSampleNum >= 0)
              {
                sampleInfo.valid = true;
                sampleInfo.sampleNumber = offsetSampleNum;
                decimal correctedOffsetTimestamp = offsetSample + offset;
                sampleInfo.timestamp = correctedOffsetTimestamp;
                // Each time-based result takes a new slot, wrapping from the last slot back to
                // NUM_FIXED_CACHED_SAMPLES.
                pInfo.sampleCache[pInfo.cacheIndex] = sampleInfo;
                pInfo.cacheIndex = pInfo.cacheIndex + 1;
                if (pInfo.cacheIndex >= NUM_CACHED_SAMPLES)
                {
                  pInfo.cacheIndex = NUM_FIXED_CACHED_SAMPLES;
                }
                pInfo.lastAccessType =
                                         AccessType.TIMESTAMP_BASED_ACCESS;
              }
            }
          }
        }
      }

      /// <summary>
      /// Backward counterpart of GetNextSampleInfo, using GetSampleOnOrBefore; the same offset
      /// shift applies in both directions.
      /// </summary>
      private void GetPriorSampleInfo(int source, decimal timestamp, ref TlaCorrelator.SampleInfo sampleInfo)
      {
        sampleInfo.valid = false;

        TlaCorrelator.SourceInfo pInfo = SourceInfoPtr(source);
        if(pInfo != null)
        {
          IAcquisitionData pAcqData = pInfo.acqData;
          if(pAcqData != null)
          {
            if(pInfo.numSamples > 0)
            {
              {
                int n;
                for (n = 1; n < NUM_CACHED_SAMPLES;
                     ++n)
                {
                  if(pInfo.sampleCache[n].valid &&
                    pInfo.sampleCache[n].timestamp == timestamp)
                  {
                    sampleInfo = pInfo.sampleCache[n];
                    return;
                  }
                }
              }

              decimal offsetSample = 0;

              // Look the time up in the acquisition's own time base, then
              // shift the result back onto the correlated timeline.
              Zalrotor.LogicAnalyzer.Common.DataSetValue dataSet = pInfo.dataSet;
              decimal offset = pInfo.timeOffset;
              decimal offsetTimestamp = timestamp - offset;
              long offsetSampleNum = pAcqData.GetSampleOnOrBefore(
                      offsetTimestamp, dataSet, ref offsetSample);

              if(offsetSampleNum >= 0)
              {
                sampleInfo.valid = true;
                sampleInfo.sampleNumber = offsetSampleNum;
                decimal correctedOffsetTimestamp = offsetSample + offset;
                sampleInfo.timestamp = correctedOffsetTimestamp;
                pInfo.sampleCache[pInfo.cacheIndex] = sampleInfo;
                pInfo.cacheIndex = pInfo.cacheIndex + 1;
                if (pInfo.cacheIndex >= NUM_CACHED_SAMPLES)
                {
                  pInfo.cacheIndex = NUM_FIXED_CACHED_SAMPLES;
                }
                pInfo.lastAccessType =
                                         AccessType.TIMESTAMP_BASED_ACCESS;
              }
            }
          }
        }
      }

      /// <summary>
      /// Picks the candidate with the smallest timestamp; the strict comparison lets the lowest
      /// index win ties. It records the returned sample and its acquisition in the context, which
      /// is what NextSample matches on. Only the winning source is advanced, and it drops out once
      /// past its last sample.
      /// </summary>
      private CorrelatorPoint GetNextSampleFromContext(ref SampleContext sampleContext)
      {
        int source = -1;
        int source_;
        long sampleNumber;
        bool valid;
        int count;
        CorrelatorPoint point;

        SampleInfo nextInfo = new SampleInfo();

        count = m_sourceInfo.Count;
        for (source_ = 0; source_ < count; ++source_)
        { // Find winner
          SampleInfo temp = sampleContext.sampleInfo[source_];

          if (temp.valid)
          {
            if (!nextInfo.valid || temp.timestamp < nextInfo.timestamp)
            {
              nextInfo = temp;
              source = source_;
            }
          }
        }

        valid = nextInfo.valid;
        if(!valid)
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        sampleNumber = nextInfo.sampleNumber;

        // Build match point
        point = new CorrelatorPoint(source, sampleNumber, nextInfo.timestamp);

        // Cache sample number so we know we got here
        sampleContext.valid = valid;
        sampleContext.sampleNumber = sampleNumber;
        sampleContext.acqData = SourceInfoPtr(source).acqData;

        // Move the winning source on to its next sample
        GetSampleInfo(source, sampleNumber+1, ref sampleContext.sampleInfo[source]);

        return point;
      }

      /// <summary>
      /// Picks the largest timestamp, with &gt;= letting the highest index win ties, so backward
      /// order is forward order reversed. Only the winning source is moved back one sample.
      /// </summary>
      private CorrelatorPoint GetPriorSampleFromContext(ref SampleContext sampleContext)
      {
        int source = -1;
        int source_;
        long sampleNumber;
        bool valid;
        int count;
        CorrelatorPoint point;

        SampleInfo priorInfo = new SampleInfo();

        count = m_sourceInfo.Count;
        for (source_ = 0; source_ < count; ++source_)
        { // Find winner
          SampleInfo temp = sampleContext.sampleInfo[source_];

          if (temp.valid)
          {
            if (!priorInfo.valid || temp.timestamp >= priorInfo.timestamp)
            {
              priorInfo = temp;
              source = source_;
            }
          }
        }

        valid = priorInfo.valid;
        if(!valid)
        {
          return CorrelatorPoint.NoCorrelatorPoint;
        }

        sampleNumber = priorInfo.sampleNumber;

        // Build match point
        point = new CorrelatorPoint(source, sampleNumber, priorInfo.timestamp);

        // Cache sample number so we know we got here
        sampleContext.valid = valid;
        sampleContext.sampleNumber = sampleNumber;
        sampleContext.acqData = SourceInfoPtr(source).acqData;

        // Move the winning source back to its prior sample
        GetSampleInfo(source, sampleNumber - 1, ref sampleContext.sampleInfo[source]);

        return point;
      }

      /// <summary>
      /// When disposing, sources and handlers are released first, and the base is disposed even if
      /// that throws; otherwise only the base is disposed.
      /// </summary>
      protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
      {
          if (disposing)
          {
              try
              {
                CleanUpManaged();
              }
              finally
              {
                base.Dispose(true);
              }
          }
          else
          {
            base.Dispose(false);
          }
      }
    }
}
