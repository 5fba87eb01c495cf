// Stands in for the native host application: the outcome of a change to a trigger resource.

/// <summary>The action status the trigger program reports for the change (0: accepted).</summary>
public unsafe struct JmTriggerResourceStatus
{
    public JmTrigActionStatus m_actionStatus;
}
