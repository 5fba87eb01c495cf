using System;
using System.Runtime.Serialization;

/// <summary>
/// Support for serializing objects
/// </summary>
[Serializable]
internal class PlugInSerializer : ISerializable
{
	#region Constructor/Destructor

	/// <summary>
	/// Prepare for serialization
    /// </summary>
    /// <param name="info">Deserializer info</param>
    /// <param name="context">Serialization context</param>
    /// 
    public PlugInSerializer(SerializationInfo info, StreamingContext context)
    {
        m_info = info;
        m_context = context;
    }
    #endregion Constructor/Destructor

    #region Constructor/Destructor
    /// <summary>
    /// Prepare for serialization
    /// </summary>
    /// <param name="plugIn">interface to a non-tpi plugIn</param>
    /// 
    public PlugInSerializer(ISerializable plugIn)
    {
        m_plugIn = plugIn;
    }
    #endregion Constructor/Destructor

    public SerializationInfo InfoObject
    {
        get
        {
            return m_info;
        }
    }

    public StreamingContext Context
    {
        get
        {
            return m_context;
        }
    }

    #region Protected Data
    protected ISerializable m_plugIn;
    protected SerializationInfo m_info;
    protected StreamingContext m_context;
    #endregion

    public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
	{
        ISerializable plugIn = m_plugIn;
        if (plugIn != null)
        {
            plugIn.GetObjectData(info, context);
        }
	}
}
