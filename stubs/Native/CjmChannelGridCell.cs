// Stands in for the native host application: a channel cell of the channel grid.
using System;
using System.Runtime.InteropServices;

/// <summary>
/// A channel cell of the grid, laid out as CjmGridCell (+0 the header whose string is the channel
/// name, +24 the ID, +40 the row, +44 the column), then +48 the data/signal indicator, +52 non-zero
/// when setup/hold is stored with the channel, +56 non-zero when the channel controls a signal pod,
/// +60 the sample clock, +64 non-zero when a pipeline delay can be stored, +68 non-zero when the
/// pipeline delay is stored with the given start clock, +72 the pipeline delay in ps, +80 the group
/// participation indicator, +84 the hardware name (a native string). Its header's kind is
/// CjmGridCell.KindChannel.
/// </summary>
[StructLayout(LayoutKind.Explicit, Size = 88)]
public unsafe struct CjmChannelGridCell
{
    [FieldOffset(0)] internal CjmGridCell m_gridCell;
    [FieldOffset(24)] public _GUID __id;
    [FieldOffset(40)] public int nRow;
    [FieldOffset(44)] public int nColumn;
    [FieldOffset(48)] public int nDataSignalIndicator;
    [FieldOffset(52)] public int storeSetupHoldWithChannel;
    [FieldOffset(56)] public int bIsControllingSignalPod;
    [FieldOffset(60)] public int nSampleClock;
    [FieldOffset(64)] public int bCanStorePipeline;
    [FieldOffset(68)] public int storePipelineDelayWithGivenStartClock;
    [FieldOffset(72)] public long pipelineDelayPs;
    [FieldOffset(80)] public int nGroupParticipationIndicator;
    [FieldOffset(84)] internal int m_pHwName;
}
