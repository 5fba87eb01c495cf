internal partial class TriggerPlugIn
{
    /// <summary>The native trigger plug-in; null when the instance is not a trigger plug-in.</summary>
    public unsafe CnetmTriggerPlugIn* GetAfcTriggerPlugIn()
    {
        if (GetITriggerPlugin() == null)
        {
            return null;
        }
        return (CnetmTriggerPlugIn*)GetAfcPlugIn();
    }
}
